/*
 * Computes an HMAC-SHA256 over the UTF-8 bytes of a string, and encrypts a string's UTF-8 bytes
 * with Triple DES in CBC mode. Both methods rethrow any CryptographicException as a new one that
 * carries only the original message.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace OBRIVIA {
	internal class Cryptogra {
		public byte[] GetHMACSHA256(string msg, byte[] key) {
			try {
				byte[] bytes = Encoding.UTF8.GetBytes(msg);
				using (HMACSHA256 hmacsha = new HMACSHA256(key)) {
					return hmacsha.ComputeHash(bytes, 0, bytes.Length);
				}
			}
			catch (CryptographicException e) {
				throw new CryptographicException(e.Message);
			}
		}

		public byte[] Encrypt3DES(string plainText, byte[] key) {
			if (String.IsNullOrEmpty(plainText)) {
				throw new FormatException();
			}
			byte[] txtBytes = Encoding.UTF8.GetBytes(plainText);
			TripleDESCryptoServiceProvider tDes = new TripleDESCryptoServiceProvider();
			try {
				byte[] IV = new byte[8];
				tDes.BlockSize = 64;
				tDes.KeySize = 192;
				tDes.Mode = CipherMode.CBC;
				// Zeros padding fills the last block up to 8 bytes, so a 5-byte UTF-8 text
				// produces 8 bytes of ciphertext.
				tDes.Padding = PaddingMode.Zeros;
				tDes.IV = IV;
				tDes.Key = key;

				byte[] encrypted = tDes.CreateEncryptor().TransformFinalBlock(txtBytes, 0, txtBytes.Length);
				tDes.Clear();
				return encrypted;
			}
			catch (CryptographicException ce) {
				throw new CryptographicException(ce.Message);
			}
		}
	}
}
