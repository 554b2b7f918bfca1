/*
 * Stores objects as encrypted JSON followed by a 20-byte HMAC of the ciphertext, and loads them by
 * splitting that tag off the end, recomputing it and decrypting only on a match. Load and Save use
 * this tagged layout; the other loaders and SaveData read or write older layouts. The loaders
 * return default(T) instead of throwing when a file is missing, too short, tampered or
 * undecodable.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Gravity.DOB
{
	public static class SaveHelper
	{
		/// <summary>
		/// Loaders split the file at this size; a tag of another length from GetHmac would shift
		/// the split point.
		/// </summary>
		private const int HMAC_LENGTH = 20;

		public static T Load<T>(string path, EncryptionService encryptionService)
		{
			return LoadDataEx<T>(path, encryptionService);
		}

		public static void Save(object obj, string path, EncryptionService encryptionService, JsonConverter enumConverter)
		{
			SaveDataEx(obj, path, encryptionService, enumConverter);
		}

	 	// legacy support
		public static T LoadDataLegacy<T>(string path, SymmetricAlgorithm codec, KeyedHashAlgorithm hmac)
		{
			try
			{
				using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// read encrypted data
					int dataLen = (int)(fs.Length - HMAC_LENGTH);
					var encryptedData = new byte[dataLen];
					fs.Read(encryptedData, 0, encryptedData.Length);

					// read hmac hash
					var hmacHasInFile = new byte[HMAC_LENGTH];
					fs.Read(hmacHasInFile, 0, HMAC_LENGTH);

					// compute and compare HMAC hash
					var computedHmacHash = hmac.ComputeHash(encryptedData);
					// Equal byte arrays give equal Base64 strings, so the tags are compared as
					// strings.
					var hmacBase64Str = Convert.ToBase64String(hmacHasInFile);
					var computedBase64Str = Convert.ToBase64String(computedHmacHash);

					if (hmacBase64Str != computedBase64Str)
					{
						Debug.LogErrorFormat("File {0} verification failed", path);
						return default(T);
					}
					var json = EncryptionService.DecryptString(encryptedData, codec);
					var data = json.FromJson<T>();
					return data;
				}
			}
			catch (Exception)
			{
				return default(T);
			}
		}

		// legacy support
		private static T LoadData<T>(string path, EncryptionService encryptionService)
		{
			try
			{
				using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					int dataLen = (int)fs.Length;
					var encryptedData = new byte[dataLen];
					fs.Read(encryptedData, 0, encryptedData.Length);

					var json = encryptionService.DecodeString(encryptedData);
					var data = json.FromJson<T>();
					return data;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Debug.LogErrorFormat("File {0} corrupted", path);
				return default(T);
			}
		}

		/// <summary>
		/// Same layout and checks as LoadDataLegacy, but keyed through encryptionService and
		/// logging failures.
		/// </summary>
		private static T LoadDataEx<T>(string path, EncryptionService encryptionService)
		{
			try
			{
				using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// read encrypted data
					int dataLen = (int)(fs.Length - HMAC_LENGTH);
					var encryptedData = new byte[dataLen];
					fs.Read(encryptedData, 0, encryptedData.Length);

					// read hmac hash
					var hmacHasInFile = new byte[HMAC_LENGTH];
					fs.Read(hmacHasInFile, 0, HMAC_LENGTH);

					// compute and compare HMAC hash
					var computedHmacHash = encryptionService.GetHmac(encryptedData);
					var storedHashString = Convert.ToBase64String(hmacHasInFile);
					var computedHashString = Convert.ToBase64String(computedHmacHash);
					if (storedHashString != computedHashString)
					{
						Debug.LogErrorFormat("File {0} verification failed", path);
						return default(T);
					}
					var json = encryptionService.DecodeString(encryptedData);
					var data = json.FromJson<T>();
					return data;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Debug.LogErrorFormat("File {0} corrupted", path);
				return default(T);
			}
		}

		// legacy support
		private static void SaveData(object obj, string path, EncryptionService encryptionService, JsonConverter enumConverter)
		{
			string json = obj.ToJson(Formatting.Indented, enumConverter);
			byte[] data = encryptionService.EncodeString(json);
			using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				fs.Write(data, 0, data.Length);
			}
		}

		private static void SaveDataEx(object obj, string path, EncryptionService encryptionService, JsonConverter enumConverter)
		{
			// Compact JSON keeps files small; the HMAC is computed over the ciphertext, not the
			// plain text.
			string json = obj.ToJson(Formatting.None, enumConverter);
			var encryptedData = encryptionService.EncodeString(json);
			var hmacHash = encryptionService.GetHmac(encryptedData);

			// FileMode.Create truncates an existing file before the ciphertext and then the tag
			// are written.
			using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				fs.Write(encryptedData, 0, encryptedData.Length);
				fs.Write(hmacHash, 0, hmacHash.Length);
			}
		}
	}
}
