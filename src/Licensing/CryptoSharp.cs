using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SELVEREN.Common.Licensing
{
    //  This class provides encryption and decryption of unlock codes using the DES algorithm.
    //
    //  It is clearly NOT the most secure system in the world. However, as an extra
    //  layer of encryption/obfuscation it does the job.  We're just 'scrambling'
    //  the bits to make sure the actual unlock code is kinda complicated.
    //
    //  The steps are:
    //      1) the DES encryption creates a byte array from the 16-char text, which is then
    //      2) converted into a 48-char hex string, that is the license key
    //___________________________________________________________________________________

    public class CryptoSharp
    {
        /// <summary>
        /// 16 ASCII characters are 16 bytes of UTF-8. DES works in 8-byte blocks, and its default
        /// PKCS7 padding adds a whole extra block when the length is already a multiple of 8. That
        /// gives 24 bytes, written as 48 hex characters.
        /// </summary>
        public const int DecryptionHexKeyLength = 48;
        public const int TextToEncryptLength = 16;
        /// <summary>
        /// TryExtractUnlockCodeAndLevel strips every occurrence of this before parsing, so keys can
        /// be shown in groups joined by it.
        /// </summary>
        public const string SEPARATOR = " - ";

        /// <summary>
        /// Used as both the DES key and the IV. DES needs exactly 8 key bytes, and Decrypt must use
        /// the same bytes to read keys made by Encrypt.
        /// </summary>
        readonly static byte[] Bytes = ASCIIEncoding.ASCII.GetBytes("CHANGEME");
        string _cryptedString;
        string _originalString;

        #region constructors

        public CryptoSharp()
        {
            this._originalString = "";
            this._cryptedString = "";
        }

        #endregion Constructors


        /// <summary>
        /// Returns 48 uppercase hex characters for 16 ASCII characters. Non-ASCII characters take
        /// more UTF-8 bytes, giving a longer result that Decrypt rejects.
        /// </summary>
        public string Encrypt(string textToEncrypt)
        {
            _originalString = textToEncrypt;
            if (string.IsNullOrEmpty(_originalString))
                throw new System.InvalidOperationException("The string which needs to be encrypted cannot be null.");
            //make sure what's being passed in is exactly 16 characters long
            if (textToEncrypt.Length != TextToEncryptLength)
                throw new System.ArgumentOutOfRangeException("The string must be exactly " + TextToEncryptLength.ToString() + " characters long.");

            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, DES.CreateEncryptor(Bytes, Bytes), CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(cs);
            writer.Write(this._originalString);
            // The writer buffers characters, so it must be flushed before FlushFinalBlock;
            // otherwise the padded final block is written before the text reaches the crypto
            // stream.
            writer.Flush();
            cs.FlushFinalBlock();
            writer.Flush();
            // GetBuffer returns the whole internal buffer, which can be longer than what was
            // written; ms.Length limits the reads to the encrypted bytes.
            this._cryptedString = System.Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
            //Here is where the bytes get turned into a 48-char hex key (each byte is represented by 2 hex chars):
            return ByteArrayToHexString(ms.GetBuffer(), (int)ms.Length);
        }

        /// <summary>
        /// Interleaves the level, as four hex digits, into shorterKey and appends one hex digit for
        /// the divisor. The extractor reads back exactly 8 key characters and 4 level digits, so
        /// this round-trips only for an 8-character shorterKey and a level from 0 to 65535. Example
        /// with num = 1, shorterKey "ABCDEFGH" and level 10: "A" + "000A" + "BCDEFGH" + "0" =
        /// "A000ABCDEFGH0".
        /// </summary>
        public static string EmbedLevelIntoUnlockCode(string shorterKey, int levelToEmbed)
        {
            // Calls within the same tick get the same seed and so the same divisor.
            Random myRandy = new Random(Environment.TickCount);
            int num = myRandy.Next(1, TextToEncryptLength);   //Needs to be >0  (because dividing by zero makes Exceptions), less than 16 since that's the full length of the unlock code we INPUT to CryptoSharp by default
            string toReturn = levelToEmbed.ToString("X4");   //You can pass over to hex a max-length-of-4 value... so from 0-65535, or in hex:  FFFF
            string result = String.Empty;
            int i = 0;
            int toReturnPosition = 0;
            int shorterKeyPosition = 0;
            // i is the running sum 0, 1, 3, 6, 10, ... of j. TryExtractUnlockCodeAndLevel repeats
            // the same i and j tests, so this schedule must change in both places together.
            for (int j = 0; toReturnPosition + shorterKeyPosition < (TextToEncryptLength - 4); j++)
            {   //Though this *could* be longer, since the Other Key at this point is guaranteed to be 12 chars long, this LOOP must be less than 16-4 (12) long.
                i += j;
                if (j > 0)          //Never modulo zero!
                {
                    if (((i % num) == 0) || ((j % num) == 1))      //Only starting at 1 means we could...  be reeeeeeally unlucky and miss each of the four, if they don't get embedded early enough.
                    {   //One in *num* will randomly be the level being embedded--
                        if (toReturnPosition < toReturn.Length)      //toReturn 
                        {
                            result += toReturn[toReturnPosition].ToString();
                            toReturnPosition++;
                            continue;   //Don't print a second time, since we had a "check" say "add me (the level) by my turn to add to your string" so move out of here.
                        }
                    }
                }
                //in all other cases, we print out the next shorterKey letter...
                if (shorterKeyPosition < shorterKey.Length)     //shorterKey
                {
                    result += shorterKey[shorterKeyPosition].ToString();
                    shorterKeyPosition++;
                }
            }
            //Slap on the divisor we used at the end so we know what divisor to use during extraction...
            result += (num - 1).ToString("X1");
            return result;
        }

        /// <summary>
        /// Returns false, with a null code and level -1, for any key it cannot parse, including
        /// empty keys and non-hex digits. The last character gives the divisor, and only the first
        /// 12 characters left after removing separators are read.
        /// </summary>
        public static bool TryExtractUnlockCodeAndLevel(string key, out string unlockCode, out int level)
        {
            key = key.Replace(CryptoSharp.SEPARATOR, string.Empty);
            try
            {
                // Undoes the (num - 1) stored by EmbedLevelIntoUnlockCode. A final 'F' gives 16,
                // which the embedder never writes but is still accepted.
                int itemCount = Int32.Parse(key[key.Length - 1].ToString(CultureInfo.InvariantCulture), System.Globalization.NumberStyles.HexNumber) + 1;
                int i = 0;
                int toReturnPosition = 0;
                StringBuilder result = new StringBuilder();  //result
                StringBuilder toReturn = new StringBuilder();  //toReturn
                // Every read advances toReturnPosition, so the loop ends after 12 characters: 8
                // for the code and 4 for the level.
                for (int j = 0; toReturnPosition < (TextToEncryptLength - 4); j++)
                {   //Though this *could* be longer, since the Other Key at this point is guaranteed to be 12 chars long, this LOOP must be less than 16-4 (12) long.
                    i += j;
                    if (j > 0)          //Never modulo zero!
                    {
                        if (((i % itemCount) == 0) || ((j % itemCount) == 1))
                        {   //One in *num* will randomly be the level being embedded--
                            if (toReturn.Length < 4)      //the level is 4 hex chars
                            {
                                toReturn.Append(key[toReturnPosition]);
                                toReturnPosition++;
                                continue;   //Don't read it a second time as part of the unlock code
                            }
                        }
                    }
                    //in all other cases, we read the next shorterKey letter...
                    if (result.Length < (TextToEncryptLength / 2))     //16/2 is 8
                    {
                        result.Append(key[toReturnPosition]);
                        toReturnPosition++;
                    }
                    else if (j > 255)
                    {   //Someone will provide corrupt data
                        unlockCode = null;
                        level = -1;
                        return false;   //no infinite loops or weird crashes if you give bad keys.
                    }
                }
                unlockCode = result.ToString();
                level = Int32.Parse(toReturn.ToString(), System.Globalization.NumberStyles.HexNumber);
                return true;        //success!
            }
            catch (Exception)
            {
                unlockCode = null;
                level = -1;
                return false;   //no infinite loops or weird crashes if you give bad keys.
            }
        }

        /// <summary>
        /// Inverse of Encrypt: 48 hex characters become 24 bytes, are decrypted with the same key
        /// and IV, and the padding is removed to give the 16 original characters.
        /// </summary>
        public string Decrypt(string hexToDecrypt)
        {
            this._originalString = hexToDecrypt;
            if (string.IsNullOrEmpty(this._originalString))
                throw new System.InvalidOperationException("The string which needs to be decrypted cannot be null.");
            //make sure what's being passed in is exactly 48 hex characters long
            if (this._originalString.Length != DecryptionHexKeyLength)
                throw new System.ArgumentOutOfRangeException("The string which needs to be decrypted must be exactly " + DecryptionHexKeyLength.ToString() + " in length.");
            // Non-hex characters make Byte.Parse throw FormatException here.
            byte[] array = HexStringToByteArray(this._originalString);
            this._originalString = System.Convert.ToBase64String(array, 0, array.Length);
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            CryptoStream cs = new CryptoStream(new MemoryStream(Convert.FromBase64String(this._originalString)), DES.CreateDecryptor(Bytes, Bytes), CryptoStreamMode.Read);
            // Reads UTF-8, the same default encoding StreamWriter used in Encrypt. Bytes that do
            // not decrypt to valid padding surface as a CryptographicException during the read.
            StreamReader reader = new StreamReader(cs);
            this._cryptedString = reader.ReadToEnd();
            return this._cryptedString;
        }

        /// <summary>
        /// Two characters per byte, in either case; an odd length throws IndexOutOfRangeException
        /// at i + 1.
        /// </summary>
        static byte[] HexStringToByteArray(string hexString)
        {
            //where 48/2 is how many bytes wide the array is
            byte[] byteArray = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length; i += 2)
            {
                string hex = hexString[i].ToString() + hexString[i + 1].ToString();
                byteArray[i / 2] = Byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
            }
            return byteArray;
        }

        /// <summary>
        /// Writes length bytes as uppercase pairs, so 24 bytes give 48 characters; buffer bytes
        /// past length are ignored.
        /// </summary>
        private static string ByteArrayToHexString(byte[] bytes, int length)
        {
            //The final thing is to convert all the answer into a 48-char hex string to be our key...
            StringBuilder output = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                output.Append(String.Format("{0:X2}", bytes[i]));
            }
            return output.ToString();
        }

    }
}
