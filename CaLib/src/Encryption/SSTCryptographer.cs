/*
 * Encrypts and decrypts strings with a password, sharing one cached key pair derived from the last
 * password used. Encrypt writes the IV, the ciphertext and a MAC over both; Decrypt checks that
 * MAC before decrypting anything.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CaLib.Encryption
{
	/// <summary>
	/// パスワードによる文字列の暗号化と復号です。
	/// 形式は Base64(IV 16 バイト + AES-256-CBC の暗号文 + HMAC-SHA256 32 バイト) です。
	/// 鍵はパスワードから PBKDF2 で作り、最後に使ったパスワードの分を覚えておきます(ファイル一つ分の属性を速く処理するため)。
	/// </summary>
	public static class SSTCryptographer
	{
		private const int IvSize = 16;
		private const int MacSize = 32;
		private const int Iterations = 10000;
		/// <summary>
		/// The salt is fixed, so the same password always gives the same keys.
		/// </summary>
		private static readonly byte[] salt_ = Encoding.UTF8.GetBytes("CaLib.Encryption.SSTCryptographer");

		// 最後に作った鍵 (パスワード, 暗号鍵, 認証鍵)
		private static Tuple<string, byte[], byte[]> keys_;

		/// <summary>
		/// UTF-8 の文字列を暗号化し、Base64 文字列で返します。
		/// </summary>
		public static string Encrypt(string text, string password)
		{
			var keys = GetKeys(password);
			using (Aes aes = Aes.Create())
			using (MemoryStream ms = new MemoryStream())
			{
				aes.Key = keys.Item2;
				// A fresh random IV on each call makes equal texts encrypt to different outputs.
				aes.GenerateIV();
				ms.Write(aes.IV, 0, IvSize);
				byte[] plain = Encoding.UTF8.GetBytes(text);
				using (ICryptoTransform enc = aes.CreateEncryptor())
				{
					// Example: "abc" is 3 UTF-8 bytes, padded to one 16-byte block; with the
					// 16-byte IV and the 32-byte MAC that makes 64 bytes, or 88 Base64 characters.
					byte[] cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
					ms.Write(cipher, 0, cipher.Length);
				}
				using (HMACSHA256 hmac = new HMACSHA256(keys.Item3))
				{
					// GetBuffer avoids a copy; the length limits the hash to the bytes written,
					// since the buffer can be larger.
					byte[] mac = hmac.ComputeHash(ms.GetBuffer(), 0, (int)ms.Length);
					ms.Write(mac, 0, MacSize);
				}
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		/// <summary>
		/// Encrypt の結果を復号します。パスワードが違う時や壊れている時は CryptographicException です。
		/// </summary>
		public static string Decrypt(string cipher, string password)
		{
			byte[] data = Convert.FromBase64String(cipher);
			int bodyLength = data.Length - MacSize;
			var keys = GetKeys(password);
			using (HMACSHA256 hmac = new HMACSHA256(keys.Item3))
			{
				byte[] mac = hmac.ComputeHash(data, 0, Math.Max(0, bodyLength));
				// Data too short to hold an IV and a MAC fails here, before the loop or the IV
				// copy can index past the array.
				int diff = bodyLength < IvSize ? 1 : 0;
				for (int i = 0; diff == 0 && i < MacSize; i++)
				{
					diff |= mac[i] ^ data[bodyLength + i];
				}
				if (diff != 0)
				{
					throw new CryptographicException("パスワードが違うか、暗号文が壊れています。");
				}
			}
			using (Aes aes = Aes.Create())
			{
				aes.Key = keys.Item2;
				byte[] iv = new byte[IvSize];
				Buffer.BlockCopy(data, 0, iv, 0, IvSize);
				aes.IV = iv;
				using (ICryptoTransform dec = aes.CreateDecryptor())
				{
					byte[] plain = dec.TransformFinalBlock(data, IvSize, bodyLength - IvSize);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}

		// パスワードから暗号鍵と認証鍵を作る
		private static Tuple<string, byte[], byte[]> GetKeys(string password)
		{
			// Reads the cache into a local once, so the returned tuple's password and both keys
			// always belong together.
			var keys = keys_;
			if (keys == null || keys.Item1 != password)
			{
				using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt_, Iterations))
				{
					// The two 32-byte keys are consecutive output of one PBKDF2 stream, so the
					// encryption key and the MAC key differ.
					keys = Tuple.Create(password, kdf.GetBytes(32), kdf.GetBytes(32));
				}
				keys_ = keys;
			}
			return keys;
		}
	}
}
