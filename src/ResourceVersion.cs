/*
 * Lazily created singleton that holds the server's resource folder and version and builds download
 * paths from them. For folder "res" and versionByServer 7, the list path is "res/007/" and the
 * update path is "res/007/Android/". Both the device folder and the file-list name return the
 * Android values.
 */
using UnityEngine;


public class ResourceVersion
{
	private static ResourceVersion m_inst;

	public static ResourceVersion Inst {
        get 
		{
            if (m_inst == null)
			{
                m_inst = new ResourceVersion();
			}
            return m_inst;
        }
    }

	private string	m_folderVersionByServer	= string.Empty;
	public	string	folderVersionByServer
	{
		get { return m_folderVersionByServer; }
		set { m_folderVersionByServer = value; }
	}

	private int m_versionByServer			= (int)0;
	public int versionByServer 
	{
		get { return m_versionByServer; }
		set { m_versionByServer = value; }
	}

	private int m_version = (int)0;
	public int version 
	{
		get { return m_version; }
		set { m_version = value; }
	}

	private bool m_noResourceUpdate = false;
	public bool noResourceUpdate 
	{
		get { return m_noResourceUpdate; }
		set { m_noResourceUpdate = value; }
	}
	
	public static string AssetBundleFileName_Android	= "AssetBundlesFileList_Android.xml";
	public static string AssetBundleFileName_iOS		= "AssetBundlesFileList_iOS.xml";
	public static string AssetBundleFileName_Windows	= "AssetBundlesFileList_Windows.xml";
	
	private static string DeviceName_Android	= "Android";
	private static string DeviceName_iOS		= "iOS";
	private static string DeviceName_Windows	= "Windows";
	
	public string ResourceListPathByServer 
	{
		get 
		{ 
			// The format 000 pads the version to at least three digits: 7 becomes "007", while
			// 1234 stays "1234".
			return string.Format("{0}/{1:000}/", m_folderVersionByServer, m_versionByServer);
		}
	}
	
	public string ResourceUpdatePath
	{
		get 
		{	
			string deviceName = string.Empty;
			// The device folder is always Android, whatever the running platform.
			deviceName = DeviceName_Android;
		
			return string.Format("{0}{1}/", ResourceListPathByServer, deviceName);
		}
	}

	public string AssetBundleFileName
	{
		get
		{
			return AssetBundleFileName_Android;
		}
	}
}
