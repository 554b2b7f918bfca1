using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Gravity.DOB
{
	/// <summary>
	/// 암/복호화 서비스
	/// </summary>
	public class EncryptionService : MonoBehaviour
	{
		/// <summary>
		/// 암호화를 위한 패스워드
		/// </summary>
		public string password;

		/// <summary>
		/// 암호화를 위한 salt
		/// </summary>
		public string passwordSalt;

		/// <summary>
		/// The IV has its own password and salt, separate from the key's.
		/// </summary>
		public string ivPassword;

		public string ivSalt;
		/// <summary>
		/// 사용자 인식을 위한 salt
		/// </summary>
		public string uidSalt;

		/// <summary>
		/// 키 길이
		/// </summary>
		public int keySize;

		public int ivSize;

		/// <summary>
		/// 암/복호화를 위한 알고리즘 객체
		/// </summary>
		private SymmetricAlgorithm codec;

		/// <summary>
		/// 무결성 체크를 위한 알고리즘 객체
		/// </summary>
		private KeyedHashAlgorithm hmac;

		/// <summary>
		/// 암/복호화 사용 여부
		/// </summary>
		private bool useEncryption = true;

		public SymmetricAlgorithm Codec
		{
			get { return codec; }
		}

		public KeyedHashAlgorithm Hmac
		{
			get { return hmac; }
		}

		/// <summary>
		/// 싱글톤 객체
		/// </summary>
		public static EncryptionService Instance
		{
			get
			{
				// Unity's Object bool test also treats a destroyed component as missing. If none
				// is found, this returns null.
				if (!instance)
				{
					instance = FindObjectOfType(typeof (EncryptionService)) as EncryptionService;
					if (!instance)
					{
						Debug.Log("Can not find EncryptionService instance");
					}
				}

				return instance;
			}
		}

		void OnDisable()
		{
			// Cleared so the next Instance access searches the scene again.
			instance = null;
		}

		void Awake()
		{
			instance = this;

			// keySize and ivSize count bytes, since they go to GetBytes. AES accepts 16, 24 or 32
			// key bytes and a 16-byte IV.
			byte[] salt         = Encoding.UTF8.GetBytes(passwordSalt);
			Rfc2898DeriveBytes r = new Rfc2898DeriveBytes(password, salt);
			byte[] key           = r.GetBytes(keySize);

			byte[] ivSalt       = Encoding.UTF8.GetBytes(this.ivSalt);
			Rfc2898DeriveBytes iv = new Rfc2898DeriveBytes(ivPassword, ivSalt);
			byte[] ivData        = iv.GetBytes(ivSize);

			Init(key, ivData);
		}

		/// <summary>
		/// 초기화
		/// </summary>
		private void Init(byte[] key, byte[] iv)
		{
			codec      = new AesManaged();
			codec.Key  = key;
			codec.IV   = iv;

			// The HMAC is keyed with the same bytes as the AES key.
			hmac      = new HMACSHA1(key);
		}

		/// <summary>
		/// 문자열을 인코딩
		/// </summary>
		public byte[] EncodeString(string content)
		{
			byte[] data = null;
			// useEncryption is only set in its initializer here, so encoding always goes through
			// AES.
			if (useEncryption)
			{
				data = EncryptString(content, codec);
			}
			else
			{
				data = Encoding.UTF8.GetBytes(content);
			}
			return data;
		}

		/// <summary>
		/// 인코딩된 바이너리를 디코딩
		/// </summary>
		public string DecodeString(byte[] data)
		{
			string text = null;
			if (useEncryption)
			{
				text = DecryptString(data, codec);
			}
			else
			{
				text = Encoding.UTF8.GetString(data);
			}
			return text;
		}

		/// <summary>
		/// 데이터 블럭에 대한 해쉬값을 반환
		/// </summary>
		public byte[] GetHmac(byte[] data)
		{
			byte[] hash = hmac.ComputeHash(data);
			return hash;
		}

		/// <summary>
		/// 바이너리 데이터를 복호화
		/// </summary>
		/// <param name="data">바이너리 데이터</param>
		/// <param name="codec">암/복호화 객체</param>
		/// <returns>복호화된 문자열</returns>
		public static string DecryptString(byte[] data, SymmetricAlgorithm codec)
		{
			string result = null;
			using (MemoryStream memStream = new MemoryStream(data))
			{
				using (ICryptoTransform decryptor = codec.CreateDecryptor(codec.Key, codec.IV))
				{
					using (CryptoStream cryStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
					{
						using (StreamReader sr = new StreamReader(cryStream))
						{
							result = sr.ReadToEnd();
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// 텍스트를 암호화
		/// </summary>
		/// <param name="content">텍스트</param>
		/// <param name="codec">암/복호화 객체</param>
		/// <returns>암호화된 바이너리</returns>
		public static byte[] EncryptString(string content, SymmetricAlgorithm codec)
		{
			byte[] cipher = null;
			using (MemoryStream memStream = new MemoryStream())
			{
				using (ICryptoTransform encryptor = codec.CreateEncryptor(codec.Key, codec.IV))
				{
					using (CryptoStream cryStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
					{
						using (StreamWriter sw = new StreamWriter(cryStream))
						{
							sw.Write(content);
						}

						// Read after the StreamWriter is disposed, because that also closes the
						// CryptoStream and flushes the final padded block. MemoryStream.ToArray
						// still works on a closed stream.
						cipher = memStream.ToArray();
					}
				}
			}

			return cipher;
		}

		private static EncryptionService instance;
	}
}
