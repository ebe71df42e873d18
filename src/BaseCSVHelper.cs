/*
 * Parses comma-separated text into rows of string fields, loading the text through ResourceManager
 * either as plain text or after passing its bytes through SecurityPlayerPrefs.Decrypt.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using System.IO;
using System.Text;

/// <summary>
/// Holds only the accepted rows, in file order. Each call to Load appends to them, so loading twice
/// adds the rows twice.
/// </summary>
public class CSVFile
{
    private List<string[]> m_data = new List<string[]>();

    public List<string[]> Data { get { return m_data; } }

    /// <summary>
    /// Splits on newlines, strips carriage returns and splits each line on every comma, with no
    /// handling of quoted fields. A line is kept only when it has at least two fields and its first
    /// field parses as a positive integer. For example, "3,foo" is kept as ["3","foo"], while a
    /// header such as "key,name", "0,x" or a blank line is dropped.
    /// </summary>
    public void Load(TextAsset data)
    {
        string[] items = data.text.Split('\n');
        foreach (var item in items)
        {
            string item2 = Regex.Replace(item, "\r", string.Empty);
            string[] arrItem2 = item2.Split(',');
            if (arrItem2.Length <= 1)
            {
                continue;
            }

            int index = 0;
            if (int.TryParse(arrItem2[0], out index) == false)
            {
                continue;
            }

            if (index <= 0)
            {
                continue;
            }

            m_data.Add(arrItem2);
        }
    }

    /// <summary>
    /// Applies the same row rules as the TextAsset overload to a string that has already been
    /// decoded.
    /// </summary>
    public void Load(string text)
    {
        string[] items = text.Split('\n');
        foreach (var item in items)
        {
            string item2 = Regex.Replace(item, "\r", string.Empty);
            string[] arrItem2 = item2.Split(',');
            if (arrItem2.Length <= 1)
            {
                continue;
            }

            int index = 0;
            if (int.TryParse(arrItem2[0], out index) == false)
            {
                continue;
            }

            if (index <= 0)
            {
                continue;
            }

            m_data.Add(arrItem2);
        }
    }
}

public class BaseCSVHelper
{
    public static CSVFile Load(string csvPath)
    {
        return null;
    }

    #region 임베드된 Prefabs 경로 방식
    /// <summary>
    /// Returns null and logs an error when the path does not yield a TextAsset.
    /// </summary>
    public static CSVFile LoadInResource(string csvPath)
    {
        TextAsset csvData = ResourceManager.Inst.LoadResource(csvPath, typeof(TextAsset)) as TextAsset;
        if (csvData == null)
        {
            Debug.LogError("[csv] Invalid csv Path : " + csvPath);
            return null;
        }

        CSVFile csv = new CSVFile();
        csv.Load(csvData);

        return csv;
    }

    public static CSVFile LoadEncInResource(string csvPath)
    {
        TextAsset encData = ResourceManager.Inst.LoadResource(csvPath, typeof(TextAsset)) as TextAsset;
        if (encData == null)
        {
            Debug.LogError("[csv] Invalid enc Path : " + csvPath);
            return null;
        }

        Debug.Log("[debug] encData File Size [" + csvPath + "] : " + encData.bytes.Length);

        // The loaded bytes are passed through Decrypt and the result is read as UTF-8 before
        // parsing.
        byte[] byteArray = SecurityPlayerPrefs.Decrypt(encData.bytes);
        string encodedString = System.Text.Encoding.UTF8.GetString(byteArray);

        CSVFile csvFile = new CSVFile();
        csvFile.Load(encodedString);

        return csvFile;
    }
    #endregion


}
