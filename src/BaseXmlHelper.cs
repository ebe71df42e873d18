/*
 * Loads XML documents from a TextAsset or from a ResourceManager path, and reads typed attribute
 * values from nodes, reporting through a bool whether each value was found.
 */
using System.Xml;
using System.IO;
using UnityEngine;

public class BaseXmlHelper
{
    /// <summary>
    /// Returns null for a null asset. Malformed XML makes Load throw rather than return null.
    /// </summary>
    public static XmlDocument LoadInResource(TextAsset xmlData)
    {
        XmlDocument xmlDoc = new XmlDocument();
        if (xmlData == null)
        {
            Debug.Log("Invalid xmlData");
            return null;
        }

        using (XmlReader reader = XmlReader.Create(new StringReader(xmlData.text)))
        {
            xmlDoc.Load(reader);
        }
        return xmlDoc;
    }

    /// <summary>
    /// Returns null and logs when the path does not yield a TextAsset.
    /// </summary>
    public static XmlDocument LoadInResource(string xmlPath)
    {
        XmlDocument xmlDoc = new XmlDocument();
        TextAsset textAsset = ResourceManager.Inst.LoadResource(xmlPath, typeof(TextAsset)) as TextAsset;
        if (textAsset == null)
        {
            Debug.Log("Invalid xml Path : " + xmlPath);
            return null;
        }

        using (XmlReader reader = XmlReader.Create(new StringReader(textAsset.text)))
        {
            xmlDoc.Load(reader);
        }

        return xmlDoc;
    }

    /// <summary>
    /// In each GetValue overload, a missing attribute returns false with a default value: empty for
    /// string, -1 for int and double, and false for bool.
    /// </summary>
    public static bool GetValue(XmlNode xn, string key, out string value)
    {
        XmlAttribute attr = xn.Attributes[key];
        if (attr == null)
        {
            value = string.Empty;
            return false;
        }

        value = attr.Value;
        return true;
    }

    public static bool GetValue(XmlNode xn, string key, out int value)
    {
        XmlAttribute attr = xn.Attributes[key];
        if (attr == null)
        {
            value = -1;
            return false;
        }

        // XmlConvert throws on text that is not a valid integer, so a bad value raises an
        // exception rather than returning false.
        value = XmlConvert.ToInt32(attr.Value);
        return true;
    }

    public static bool GetValue(XmlNode xn, string key, out double value)
    {
        XmlAttribute attr = xn.Attributes[key];
        if (attr == null)
        {
            value = -1;
            return false;
        }

        value = XmlConvert.ToDouble(attr.Value);
        return true;
    }

    public static bool GetValue(XmlNode xn, string key, out bool value)
    {
        XmlAttribute attr = xn.Attributes[key];
        if (attr == null)
        {
            value = false;
            return false;
        }

        // Only the exact lowercase "true" or "false" is accepted; any other text, such as "True",
        // returns false with value false.
        if (attr.Value == "true")
        {
            value = true;
        }
        else if (attr.Value == "false")
        {
            value = false;
        }
        else
        {
            value = false;
            return false;
        }
        return true;
    }
}
