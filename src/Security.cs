using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MacMBoxExport
{
	/// <summary>
	/// Encrypts one config line: AES with a key made from the key string (SHA-256), a random IV
	/// in front of the cipher text, all as one Base64 line.
	/// </summary>
	public static class Security
	{
		public static string Encrypt(string text, string key)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(text);
				byte[] cipher = aes.EncryptCbc(plain, aes.IV);
				byte[] all = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo(all, 0);
				cipher.CopyTo(all, aes.IV.Length);
				return Convert.ToBase64String(all);
			}
		}

		public static string Decrypt(string text, string key)
		{
			byte[] all = Convert.FromBase64String(text);
			using (Aes aes = Aes.Create())
			{
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
				byte[] iv = new byte[16];
				Array.Copy(all, iv, 16);
				byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(all, 16, all.Length - 16), iv);
				return Encoding.UTF8.GetString(plain);
			}
		}
	}
}
