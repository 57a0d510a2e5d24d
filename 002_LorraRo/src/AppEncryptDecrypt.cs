namespace LorraRo
{
	/// <summary>
	/// The second layer AppDatabase puts over the security questions and answers, which callers
	/// hand in already encrypted with TextEncryption: the same cipher once more under the app key.
	/// </summary>
	internal static class AppEncryptDecrypt
	{
		internal static string SimpleEncrypt(string text) => TextEncryption.Encrypt(text, AppGlobal.GetPassword);

		/// <summary>"" for an empty column, "-1" for what cannot be decrypted.</summary>
		internal static string SimpleDecrypt(string text) => TextEncryption.Decrypt(text, AppGlobal.GetPassword);
	}
}
