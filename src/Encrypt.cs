using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encrypts the web API's request body, sent as the field "a" when NetworkManagerBase.m_encrpyt
/// is on: AES-128-CBC with PKCS7 padding, Base64. Key and IV are settings shared with the server.
/// </summary>
public class Encrypt
{
	public static string Key = "GameWebApiKey128";
	public static string IV = "GameWebApiIV0128";

	public static string AESEnc(string text)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = Encoding.UTF8.GetBytes(Key);
			aes.IV = Encoding.UTF8.GetBytes(IV);
			byte[] data = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
		}
	}
}
