/*
 * Holds the key-to-text table read from an XML resource under "String/". Each "stringinfo/string"
 * node adds its "key" and "string" values. A duplicate key keeps its first value, and in show-key
 * mode each key maps to itself. A guard flag makes Load do nothing until Reset clears the table.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;


public class ResourceStringInfo
{
	//-------------------------------------------------------
	// Member
	
	private bool 						m_isLoad	= false;
	private Dictionary<string,string>	m_data	= new Dictionary<string, string>();

	//-------------------------------------------------------
	// Property

	public Dictionary<string,string>		Data { get { return m_data; } }

	//-------------------------------------------------------
	// Method

	public void Reset()
	{
		Debug.Log("[Resource] Resource String Info Reset!!!!");

		m_data.Clear();

		m_isLoad	= false;
	}

	public void Load(string fileName, bool showKey)
	{
		// Load does nothing after a successful load; callers must call Reset first to read a new
		// file.
		if(m_isLoad)
		{
			return;
		}

		XmlDocument doc = BaseXmlHelper.LoadInResource("String/" + fileName);
		XmlNodeList nodeList = doc.SelectNodes("stringinfo/string");
		{
			foreach( XmlNode node in nodeList)
			{
				string key;
				if(false == BaseXmlHelper.GetValue(node , "key" , out key))
				{
					Debug.LogError("[xml] GetValue Fail");
				}
				
				string value;
				if(false == BaseXmlHelper.GetValue(node , "string" , out value))
				{
					Debug.LogError("[xml] GetValue Fail : " + key);
				}
				
				// A duplicate key keeps its first value and logs an error.
				if(m_data.ContainsKey(key))
				{
					Debug.LogError("[xml] duplicate name : " + key);
					continue;
				}
				
				if(!showKey)
				{
					m_data[key]	= value;
				}
				else
				{
					m_data[key]	= key;
				}
			}
		}
		
		m_isLoad	= true;
	}

	public void Load(bool showKey)
	{
		// Reading Instance here can create and load the ExLocalization singleton if none exists
		// yet.
		string fileName = ExLocalization.Instance.CurrentStringInfoFileName;
		
		Load(fileName , showKey);
	}
}
