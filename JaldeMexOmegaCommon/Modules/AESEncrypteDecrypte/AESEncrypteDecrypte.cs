using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace JaldeMex.Omega.Modules.AESEncrypteDecrypte
{
	/// <summary>
	/// AES-256 (CBC) of text with keys derived from a password (PBKDF2, SHA-256, random salt).
	/// The result is base64 of salt, IV, cipher text and an HMAC-SHA256 of IV and cipher text, so
	/// a wrong password or damaged text is refused rather than read as garbage.
	/// </summary>
	public static class AESEncrypteDecrypte
	{
		private const int SaltSize = 16;
		private const int IvSize = 16;
		private const int MacSize = 32;
		private const int Iterations = 10000;

		public static string EncrypteStringWithPassword(string text, string password)
		{
			byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
			DeriveKeys(password, salt, out byte[] key, out byte[] macKey);
			using (Aes aes = Aes.Create())
			{
				aes.Key = key;
				aes.GenerateIV();
				byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
				byte[] signed = aes.IV.Concat(cipher).ToArray();
				byte[] mac = HMACSHA256.HashData(macKey, signed);
				return Convert.ToBase64String(salt.Concat(signed).Concat(mac).ToArray());
			}
		}

		/// <summary>
		/// Throws CryptographicException when the password is not the one the text was encrypted
		/// with.
		/// </summary>
		public static string DecrypteStringWithPassword(string encryptedText, string password)
		{
			byte[] data = Convert.FromBase64String(encryptedText.Trim());
			if (data.Length < SaltSize + IvSize + MacSize)
			{
				throw new CryptographicException("The encrypted text is too short.");
			}
			byte[] salt = data.Take(SaltSize).ToArray();
			byte[] signed = data.Skip(SaltSize).Take(data.Length - SaltSize - MacSize).ToArray();
			byte[] mac = data.Skip(data.Length - MacSize).ToArray();
			DeriveKeys(password, salt, out byte[] key, out byte[] macKey);
			if (!CryptographicOperations.FixedTimeEquals(mac, HMACSHA256.HashData(macKey, signed)))
			{
				throw new CryptographicException("Wrong password or damaged text.");
			}
			using (Aes aes = Aes.Create())
			{
				aes.Key = key;
				byte[] iv = signed.Take(IvSize).ToArray();
				return Encoding.UTF8.GetString(aes.DecryptCbc(signed.Skip(IvSize).ToArray(), iv));
			}
		}

		private static void DeriveKeys(string password, byte[] salt, out byte[] key, out byte[] macKey)
		{
			byte[] keys = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 64);
			key = keys.Take(32).ToArray();
			macKey = keys.Skip(32).ToArray();
		}
	}
}
