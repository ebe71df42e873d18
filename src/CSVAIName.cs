/*
 * Row record that links an AI key to a nickname key and a country code.
 */
using UnityEngine;

public class CSVAIName
{
	public int key;
	public int nickNameKey;
	public string countryCode = string.Empty;	// 국가코드
}
