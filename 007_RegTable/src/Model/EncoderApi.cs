/*
 * Encrypts and decrypts whole files with AES, using a key derived from a fixed passphrase, or with
 * the byte-wise PixEncoder transform, and computes file MD5 digests. Each method buffers the
 * entire input, transforms it in one pass and writes the result to a new or truncated output file;
 * the in-memory AESDecrypt overloads instead parse the result as XML. Encryption and decryption
 * must use the same IVOption. With IVOptionPadding the random IV is stored as the first 16 bytes
 * of the file; otherwise both sides derive the same fixed IV from a second passphrase.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace RegTable.Model
{
	public class EncoderApi
	{
	    public string CalculateMD5(string filename)
	    {
		    using (var md5 = MD5.Create())
		    {
			    using (var stream = File.OpenRead(filename))
			    {
				    var hash = md5.ComputeHash(stream);
				    // The 16-byte digest is returned as 32 lowercase hex characters, with the
				    // dashes that BitConverter inserts removed.
				    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
			    }
		    }
		}

		public void AESEncrypt(string inputPlaintextFilename, string outputciphertextFileName, IVOption option)
		{
			// Null or empty paths, or a missing input file, return silently without creating any
			// output, so callers get no error signal.
			if (string.IsNullOrEmpty(inputPlaintextFilename) || string.IsNullOrEmpty(outputciphertextFileName))
			{
				return;
			}

			if (File.Exists(inputPlaintextFilename) == false)
			{
				return;
			}

			MD5CryptoServiceProvider MD5_CryptoServiceProvider = new MD5CryptoServiceProvider();
			SHA256CryptoServiceProvider SHA256_CryptoServiceProvider = new SHA256CryptoServiceProvider();
			AesCryptoServiceProvider AES_CryptoServiceProvider = new AesCryptoServiceProvider();
			// SHA-256 yields 32 bytes, so AES runs with a 256-bit key; every decrypt method
			// derives the same key the same way.
			byte[] factorSHA256 = SHA256_CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes("KEY_PASSPHRASE_PLACEHOLDER"));
			AES_CryptoServiceProvider.Key = factorSHA256;

			using (FileStream fsInputPlaintextFilename = new FileStream(inputPlaintextFilename, FileMode.Open, FileAccess.Read))
			{
				using (FileStream fsOutputciphertextFileName = new FileStream(outputciphertextFileName, FileMode.Create, FileAccess.Write))
				{
					// The whole plaintext is buffered at once; with the provider's default CBC
					// mode and PKCS7 padding, 20 input bytes become 32 ciphertext bytes.
					byte[] inByteArry = new byte[fsInputPlaintextFilename.Length];
					fsInputPlaintextFilename.Read(inByteArry, 0, inByteArry.Length);

					if (option == IVOption.IVOptionPadding)
					{
						// The provider's randomly generated 16-byte IV is written ahead of the
						// ciphertext so the decrypt side can read it back; a 20-byte input
						// therefore yields a 48-byte file.
						foreach (var item in AES_CryptoServiceProvider.IV)
							fsOutputciphertextFileName.WriteByte(item);
					}
					else
					{
						// MD5 gives exactly 16 bytes, which matches the AES block and IV size;
						// decryption must derive the same IV.
						byte[] factorMD5 = MD5_CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes("IV_PASSPHRASE_PLACEHOLDER"));
						AES_CryptoServiceProvider.IV = factorMD5;
					}
						

					using (CryptoStream cs = new CryptoStream(fsOutputciphertextFileName, AES_CryptoServiceProvider.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cs.Write(inByteArry, 0, (int)fsInputPlaintextFilename.Length);
						// Flushing the final block emits the padded last block before the streams
						// close.
						cs.FlushFinalBlock();
					}
				}
			}
		}

		public void AESDecrypt(string inputciphertextFilename, string outputplaintextFileName, IVOption option)
		{
			if (string.IsNullOrEmpty(inputciphertextFilename) || string.IsNullOrEmpty(outputplaintextFileName))
			{
				return;
			}

			if (File.Exists(inputciphertextFilename) == false)
			{
				return;
			}

			MD5CryptoServiceProvider MD5_CryptoServiceProvider = new MD5CryptoServiceProvider();
			SHA256CryptoServiceProvider SHA256_CryptoServiceProvider = new SHA256CryptoServiceProvider();
			AesCryptoServiceProvider AES_CryptoServiceProvider = new AesCryptoServiceProvider();
			byte[] factorSHA256 = SHA256_CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes("KEY_PASSPHRASE_PLACEHOLDER"));
			AES_CryptoServiceProvider.Key = factorSHA256;

			using (FileStream fsInputciphertextFilename = new FileStream(inputciphertextFilename, FileMode.Open, FileAccess.Read))
			{
				using (FileStream fsOutputplaintextFileName = new FileStream(outputplaintextFileName, FileMode.Create, FileAccess.Write))
				{
					long s = fsInputciphertextFilename.Length;
					byte[] inByteArry = new byte[s];
					fsInputciphertextFilename.Read(inByteArry, 0, inByteArry.Length);

					if (option == IVOption.IVOptionPadding)
					{
						// s becomes the ciphertext length after the IV prefix; for a 48-byte file,
						// 16 bytes become the IV and 32 are decrypted.
						s = fsInputciphertextFilename.Length - AES_CryptoServiceProvider.IV.Length;
						byte[] iv = new byte[AES_CryptoServiceProvider.IV.Length];
						for (var i = 0; i < AES_CryptoServiceProvider.IV.Length; ++i)
						{
							iv[i] = inByteArry[i];
						}
						// Dropping the prefix puts the ciphertext at index 0, which matches the
						// Write call below that starts at offset 0 with length s.
						inByteArry = inByteArry.Skip(AES_CryptoServiceProvider.IV.Length).ToArray();
						AES_CryptoServiceProvider.IV = iv;
					}
					else
					{
						byte[] factorMD5 = MD5_CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes("IV_PASSPHRASE_PLACEHOLDER"));
						AES_CryptoServiceProvider.IV = factorMD5;
					}
						
					using (CryptoStream cs = new CryptoStream(fsOutputplaintextFileName, AES_CryptoServiceProvider.CreateDecryptor(), CryptoStreamMode.Write))
					{
						// Padding is removed during the final block, so a mismatched IV option, a
						// different key or damaged data can make this step throw.
						cs.Write(inByteArry, 0, (int)s);
						cs.FlushFinalBlock();
					}
				}
			}
		}

		// decrypt without saving to disk and load the result as XML
		public void AESDecrypt(string inputciphertextFilename, MemoryStream ms, ref XDocument xml, IVOption option)
		{
			// xml keeps whatever value the caller passed when the path is empty or the file is
			// missing; the XmlDocument overload relies on this by passing null.
			if (string.IsNullOrEmpty(inputciphertextFilename))
			{
				return;
			}

			if (File.Exists(inputciphertextFilename) == false)
			{
				return;
			}

			MD5CryptoServiceProvider MD5_CryptoServiceProvider = new MD5CryptoServiceProvider();
			SHA256CryptoServiceProvider SHA256_CryptoServiceProvider = new SHA256CryptoServiceProvider();
			AesCryptoServiceProvider AES_CryptoServiceProvider = new AesCryptoServiceProvider();
			byte[] factorSHA256 = SHA256_CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes("KEY_PASSPHRASE_PLACEHOLDER"));
			AES_CryptoServiceProvider.Key = factorSHA256;

			using (FileStream fsInputciphertextFilename = new FileStream(inputciphertextFilename, FileMode.Open, FileAccess.Read))
			{
				long s = fsInputciphertextFilename.Length;
				byte[] inByteArry = new byte[s];
				fsInputciphertextFilename.Read(inByteArry, 0, inByteArry.Length);

				if (option == IVOption.IVOptionPadding)
				{
					s = fsInputciphertextFilename.Length - AES_CryptoServiceProvider.IV.Length;
					byte[] iv = new byte[AES_CryptoServiceProvider.IV.Length];
					for (var i = 0; i < AES_CryptoServiceProvider.IV.Length; ++i)
					{
						iv[i] = inByteArry[i];
					}
					inByteArry = inByteArry.Skip(AES_CryptoServiceProvider.IV.Length).ToArray();
					AES_CryptoServiceProvider.IV = iv;
				}
				else
				{
					byte[] factorMD5 = MD5_CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes("IV_PASSPHRASE_PLACEHOLDER"));
					AES_CryptoServiceProvider.IV = factorMD5;
				}

				// The decrypted plaintext is written into the caller's ms at its current position.
				using (CryptoStream cs = new CryptoStream(ms, AES_CryptoServiceProvider.CreateDecryptor(), CryptoStreamMode.Write))
				{
					cs.Write(inByteArry, 0, (int)s);
					cs.FlushFinalBlock();

					// Writing leaves ms positioned at its end, so its bytes are copied into a
					// fresh stream that starts at 0 for XDocument.Load; malformed XML throws here.
					Stream stream = new MemoryStream(ms.ToArray());
					XDocument xmlData = XDocument.Load(stream);
					xml = xmlData;
				}
			}
		}

		// decrypt without saving to disk and load the result as an XmlDocument
		public void AESDecrypt(string inputciphertextFilename, MemoryStream ms, ref XmlDocument xml, IVOption option)
		{
			XDocument xmlData = null;
			// Decryption is delegated to the XDocument overload, and the parsed result is then
			// converted.
			AESDecrypt(inputciphertextFilename, ms, ref xmlData, option);
			// A null result means that overload returned early, and xml then keeps its incoming
			// value.
			if (xmlData != null)
			{
				xml = new XmlDocument();
				xml.Load(xmlData.CreateReader());
			}
		}

		public void PixEncrypt(string inputPlaintextFilename, string outputciphertextFileName)
		{
			if (string.IsNullOrEmpty(inputPlaintextFilename) || string.IsNullOrEmpty(outputciphertextFileName))
			{
				return;
			}

			if (File.Exists(inputPlaintextFilename) == false)
			{
				return;
			}

			byte[] outData;
			using (FileStream fsInputPlaintextFilename = new FileStream(inputPlaintextFilename, FileMode.Open, FileAccess.Read))
			{
				using (FileStream fsOutputciphertextFileName = new FileStream(outputciphertextFileName, FileMode.Create, FileAccess.Write))
				{
					// The output is exactly as long as the input because PixEncoder transforms the
					// data byte for byte.
					byte[] inData = new byte[fsInputPlaintextFilename.Length];
					fsInputPlaintextFilename.Read(inData, 0, inData.Length);
					PixEncoder PixCoder = new PixEncoder();
					PixCoder.EncodeData(inData, out outData);
					fsOutputciphertextFileName.Write(outData, 0, outData.Length);
					fsOutputciphertextFileName.Flush();
				}
			}
		}

		public void PixDecrypt(string inputCiphertextFilename, string outputCiphertextFilename)
		{
			if (string.IsNullOrEmpty(inputCiphertextFilename) || string.IsNullOrEmpty(outputCiphertextFilename))
			{
				return;
			}

			if (File.Exists(inputCiphertextFilename) == false)
			{
				return;
			}

			byte[] outData;
			using (FileStream fsInputPlaintextFilename = new FileStream(inputCiphertextFilename, FileMode.Open, FileAccess.Read))
			{
				using (FileStream fsOutputciphertextFileName = new FileStream(outputCiphertextFilename, FileMode.Create, FileAccess.Write))
				{
					// The whole encoded file is buffered here, and DecodeData rewrites this local
					// buffer in place.
					byte[] inData = new byte[fsInputPlaintextFilename.Length];
					fsInputPlaintextFilename.Read(inData, 0, inData.Length);
					PixEncoder PixCoder = new PixEncoder();
					PixCoder.DecodeData(inData, out outData);
					fsOutputciphertextFileName.Write(outData, 0, outData.Length);
					fsOutputciphertextFileName.Flush();
				}
			}
		}

		/// <summary>
		/// Selects where the IV comes from; the value used to encrypt a file must also be used to
		/// decrypt it.
		/// </summary>
		public enum IVOption
		{
			IVOptionPadding = 1,
			IVOptionNoPadding = 2
		}
	}
}
