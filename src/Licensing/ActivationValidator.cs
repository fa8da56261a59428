using System;


namespace SELVEREN.Common.Licensing
{
	/// <summary>
	/// The <see cref="ActivationValidator"/> class validates activation codes locally on the end user's device.
	/// </summary>
	/// <remarks> 
	/// The local implementation of the activation validator makes it possible to license software without
	/// internet connectivity.  Additionally it is possible it remove the activation code from the software
	/// binaries and deploy a build without activation information that is then deployed to the users.  The
	/// software will prompt for an activation code and be able to validate it when the user enters the activation
	/// code.
	/// </remarks>
	public static class ActivationValidator
	{
		/// <summary>
		/// <see cref="IsUnlockCodeValid"/> locally determines the validity of an unlock code based in its registration code.
        /// </summary>
        /// <param name="registrationCode">The registration code.</param>
        /// <param name="activationCode">The activation code.</param>
        public static bool IsUnlockCodeValid(string registrationCode, string activationCode)
		{
			// Any exception counts as invalid, including an encrypted registration code shorter
			// than 40 characters.
			try
			{
				var encryptor = new CryptoSharp();
				var encryptedRegistrationCode = encryptor.Encrypt(registrationCode);
				var decryptedActivationCode = encryptor.Decrypt(encryptedRegistrationCode.Substring(0, 40) + activationCode);
				// Two checks must both pass. The activation code must equal everything after the
				// first 40 characters of the encrypted registration code. Those 40 characters plus
				// the activation code must also decrypt back to the registration code.
				return activationCode == encryptedRegistrationCode.Substring(40) && decryptedActivationCode == registrationCode;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
