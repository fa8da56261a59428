/*
 * Computes FNV-style hashes of 32 to 1024 bits over a byte sequence, holding each multi-word
 * integer as an array of 32-bit words, lowest word first. Each width's prime and basis are parsed
 * once from decimal text and split into words by the BigInteger extensions below. For every byte,
 * ComputeHash XORs it into the lowest word, then multiplies the state by the prime and keeps only
 * the width's words, so the product wraps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SELVEREN.Common;

public static class FnvHash
{
    /// <summary>
    /// Every call shares these arrays, so they must never be written to.
    /// </summary>
    private static readonly uint[] Prime32       = BigInteger.Parse("16777619").ToU32Le(1);
    private static readonly uint[] Basis32       = BigInteger.Parse("2166136261").ToU32Le(1);
    private static readonly uint[] Prime64       = BigInteger.Parse("1099511628211").ToU32Le(2);
    private static readonly uint[] Basis64       = BigInteger.Parse("14695981039346656037").ToU32Le(2);
    private static readonly uint[] Prime128      = BigInteger.Parse("309485009821345068724781371").ToU32Le(4);
    private static readonly uint[] Basis128      = BigInteger.Parse("144066263297769815596495629667062367629").ToU32Le(4);
    private static readonly uint[] Prime256      = BigInteger.Parse("374144419156711147060143317175368453031918731002211").ToU32Le(8);
    private static readonly uint[] Basis256      = BigInteger.Parse("100029257958052580907070968620625704837092796014241193945225284501741471925557").ToU32Le(8);
    private static readonly uint[] Prime512      = BigInteger.Parse("35835915874844867368919076489095108449946327955754392558399825615420669938882575126094039892345713852759").ToU32Le(16);
    private static readonly uint[] Basis512      = BigInteger.Parse("9659303129496669498009435400716310466090418745672637896108374329434462657994582932197716438449813051892206539805784495328239340083876191928701583869517785").ToU32Le(16);
    private static readonly uint[] Prime1024     = BigInteger.Parse("5016456510113118655434598811035278955030765345404790744303017523831112055108147451509157692220295382716162651878526895249385292291816524375083746691371804094271873160484737966720260389217684476157468082573").ToU32Le(32);
    private static readonly uint[] Basis1024     = BigInteger.Parse("14197795064947621068722070641403218320880622795441933960878474914617582723252296732303717722150864096521202355549365628174669108571814760471015076148029755969804077320157692458563003215304957150157403644460363550505412711285966361610267868082893823963790439336411086884584107735010676915").ToU32Le(32);

    private static byte[] ComputeHash(IEnumerable<byte> input, uint[] basis, uint[] prime, int size)
    {
        if (input == null)
            return null;

        // The XOR below writes into cur before the first Multiply replaces it, so without this
        // clone the shared basis would change for later calls.
        var cur = (uint[])basis.Clone();

        foreach (var octet in input)
        {
            // Only the low 8 bits of the lowest word take the byte.
            cur[0] ^= octet;
            // size >> 2 turns the byte width into a word count, e.g. 16 bytes gives 4 words.
            cur    = Multiply(cur, prime, size >> 2);
        }

        // Reversing the joined bytes flips word order and the byte order within each word
        // together.
        return cur.SelectMany(v => EndianAwareBitConverter.GetBytes(v, Endianness.Little))
                  .Reverse()
                  .ToArray();
    }
    /// <summary>
    /// Schoolbook multiplication cut to arraySize words, i.e. modulo 2^(32·arraySize); both inputs
    /// need at least arraySize words. Example with two words: [0xFFFFFFFF, 0] times [2, 0] gives
    /// [0xFFFFFFFE, 1].
    /// </summary>
    public static uint[] Multiply(uint[] hash, uint[] prime, int arraySize)
    {
        var tmp      = new uint[arraySize];
        var carryBuf = new ulong[arraySize + 1];

        for (var i = 0; i < arraySize; i++)
        {
            ulong carry = 0;
            // i + j never passes the last word; partial products that would land higher are
            // dropped, which is the wrap.
            for (var j = 0; j < arraySize - i; j++)
            {
                var partialMultiply = prime[j] * (ulong)hash[i] + carry;
                carry = partialMultiply >> 0x20;
                // Three values below 2^32 are added here, so the upper half is at most 2 and moves
                // into the next word through carryBuf.
                var partialAccum = (ulong)tmp[i + j] + (uint)partialMultiply + carryBuf[i + j];
                tmp[i + j]                                        =  (uint)partialAccum;
                carryBuf[i + j]                                   =  0;
                carryBuf[i + j + 1] += partialAccum >> 0x20;
            }
        }
        return tmp;
    }

    public static byte[] Compute32(IEnumerable<byte>   input) => ComputeHash(input,  Basis32,   Prime32,   4);
    public static byte[] Compute64(IEnumerable<byte>   input) => ComputeHash(input,  Basis64,   Prime64,   8);
    public static byte[] Compute128(IEnumerable<byte>  input) => ComputeHash(input, Basis128,  Prime128,  16);
    public static byte[] Compute256(IEnumerable<byte>  input) => ComputeHash(input, Basis256,  Prime256,  32);
    public static byte[] Compute512(IEnumerable<byte>  input) => ComputeHash(input, Basis512,  Prime512,  64);
    public static byte[] Compute1024(IEnumerable<byte> input) => ComputeHash(input, Basis1024, Prime1024, 128);

    private static uint[]                 ToU32Le(this BigInteger val, int size) => val.ToU32LeEnumerable(size).ToArray();
    private static IEnumerable<uint> ToU32LeEnumerable(this BigInteger val, int size)
    {
        var yielded = 0;
        var bytes   = val.ToByteArray();
        var i       = 0;
        // Takes whole 4-byte groups from ToByteArray's little-endian bytes while leaving 1 to 4
        // bytes, e.g. 6 bytes give bytes 0–3 here and bytes 4–5 below.
        while (i < bytes.Length - 4)
        {
            yield return bytes[i]                    +
                        ((uint)       bytes[i + 1]   << 8)  +
                        ((uint)       bytes[i + 2]   << 16) +
                        ((uint)       bytes[i + 3]   << 24);
            yielded += 1;
            i       += 4;
        }

        // The remaining bytes, including any zero sign byte, form one word, each shifted 8 bits
        // above the last.
        if (yielded < size)
        {
            var accum    = 0U;
            var accumSec = 0;
            while (i < bytes.Length)
            {
                accum +=  (uint)bytes[i] << accumSec;
                i     += 1;
                accumSec += 8;
            }

            yield return accum;
            yielded    += 1;
        }

        // Pads with zero words so small values still fill the full width.
        while (yielded < size)
        {
            yield return 0;
            yielded += 1;
        }
    }
}
