/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding, passing ciphertext around
 * as Base64. SetKey and SetIV turn strings into UTF-8 byte arrays, and keySize and blockSize must
 * be assigned before either call. Both methods catch every exception, log it, and return an empty
 * string, so callers get the same result for a failure as for empty output.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

internal class AS_BattleProtect
{
	//--------------------------------------------------------------
	public static	int		keySize;
	public static	int		blockSize;

	/// <summary>
	/// Filled only by SetKey and SetIV; until both have run they are null and every encrypt or
	/// decrypt fails into the catch block.
	/// </summary>
	static byte[] KeyBytes;
	static byte[] IVBytes;
	//--------------------------------------------------------------
	static internal string key = string.Empty;
	static internal string iv = string.Empty;

	static internal void SetKey( string _key )
	{
		key = _key;

		UTF8Encoding utf8 = new UTF8Encoding();
		// The UTF-8 byte count must equal keySize / 8, for example 32 bytes for a keySize of 256;
		// otherwise assigning Key fails and the error is logged.
		KeyBytes = utf8.GetBytes(key);
	}
	static internal void SetIV( string _iv )
	{
		iv = _iv;

		UTF8Encoding utf8 = new UTF8Encoding();
		IVBytes = utf8.GetBytes(iv);
	}

    static internal string EncryptRJ256(string plainText)
    {
		//--------------------------------------------------------------
		UTF8Encoding utf8 = new UTF8Encoding();
		byte[] encrypted;
		string  result = string.Empty;


        try
        {
            using (AesManaged rijAlg = new AesManaged())
            {
				try
				{
					rijAlg.Padding	= PaddingMode.PKCS7;
					rijAlg.Mode		= CipherMode.CBC;
					rijAlg.KeySize	= keySize;			// 512->overflow
		            // AesManaged accepts only a 128-bit block size, so blockSize must be 128 and
		            // the IV string must encode to 16 bytes.
		            rijAlg.BlockSize= blockSize;
		            rijAlg.Key		= KeyBytes;
        		    rijAlg.IV		= IVBytes;
            
		            MemoryStream msEncrypt = new MemoryStream();
        		    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, rijAlg.CreateEncryptor(KeyBytes, IVBytes), CryptoStreamMode.Write))
        		    {
        		        // Disposing the writer flushes and closes the CryptoStream, which writes
        		        // the final padded block; that is why ToArray runs only after this using
        		        // block.
        		        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
		                {
		                    swEncrypt.Write(plainText);
		                }
 
		                encrypted = msEncrypt.ToArray();
		            }
				}
				finally
				{
					// Clear releases the algorithm's key material whether or not encryption
					// succeeded.
					rijAlg.Clear();	// clear
				}
			}
			result = Convert.ToBase64String(encrypted);
        }
        catch(Exception e)
        {
			AS_Log.Error("ERROR: EncryptRJ256 error");
			AS_Log.Error("Exception:" + e.ToString());
        }

		return result;
        //--------------------------------------------------------------
	}

    static internal string DecryptRJ256(string input)
    {
		//--------------------------------------------------------------
		string plaintext = string.Empty;

        try
        {
			//--------------------------------------------------------------
			byte[] input_bytes = Convert.FromBase64String(input);

			UTF8Encoding utf8 = new UTF8Encoding();
			byte[] DC_KeyBytes	= utf8.GetBytes( key );
			byte[] DC_IVBytes	= utf8.GetBytes( iv );


			//--------------------------------------------------------------
            using (AesManaged rijAlg = new AesManaged())
            {
				try
				{
					rijAlg.Padding	= PaddingMode.PKCS7;
					rijAlg.Mode		= CipherMode.CBC;
					rijAlg.KeySize	= keySize;			// 512->overflow
					rijAlg.BlockSize= blockSize;
					rijAlg.Key		= KeyBytes;
					rijAlg.IV		= IVBytes;

					MemoryStream msDecrypt = new MemoryStream(input_bytes);
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, rijAlg.CreateDecryptor(KeyBytes, IVBytes), CryptoStreamMode.Read))
					{
						using (StreamReader srDecrypt = new StreamReader(csDecrypt))
						{
							// The reader decodes UTF-8, matching the StreamWriter used when
							// encrypting. A wrong key or IV, or altered data, usually fails the
							// padding check and ends in the catch block.
							plaintext = srDecrypt.ReadToEnd();
						}
					}
				}
				finally
				{
					rijAlg.Clear();
				}
			}
        }
        catch(Exception e)
        {
			AS_Log.Error("ERROR: DecryptRJ256 error");
			AS_Log.Error("Exception:" + e.ToString());
        }

        return plaintext;
    }
}
