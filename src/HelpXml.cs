using UnityEngine;
using System.Xml;

public class HelpXml
{
	/// <summary>
	/// Reads an XML file, e.g. the cached asset-bundle list; null when it can't be read.
	/// </summary>
	public static XmlDocument Load(string path)
	{
		XmlDocument doc = new XmlDocument();
		try
		{
			doc.Load(path);
		}
		catch (System.Exception e)
		{
			Debug.LogError("[HelpXml] Load Fail : " + path + " " + e.Message);
			return null;
		}
		return doc;
	}
}
