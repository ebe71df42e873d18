/*
 * Brings the locally cached asset bundles up to date with the server and loads them into
 * ResourceManager. A coroutine first compares the local bundle list XML with the server version
 * and downloads a newer list if needed. It then loads each listed bundle from persistent storage,
 * downloading a file again when loading fails. If every bundle loads, it saves the new list and
 * reloads the CSV and localization data; if any fails, it unloads all bundles. The caller learns
 * the result through a callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public class AssetBundleManager : MonoBehaviour
{
    /// <summary>
    /// Invoked once at the very end of CoUpdateResource with the final result code.
    /// </summary>
    public delegate void Callback(RetCode ret);

    /// <summary>
    /// Once the update sets an error code, no later step resets it to Success. A later error
    /// replaces an earlier one.
    /// </summary>
    public enum RetCode
    {
        Success,
        ErrDownXml,
        ErrDownAssetBundle,
        ErrLoadAssetBundle,
    }

    static AssetBundleManager m_inst = null;
    /// <summary>
    /// Set in Awake, so it is null until this component has woken.
    /// </summary>
    public static AssetBundleManager Inst
    {
        get
        {
            return m_inst;
        }
    }

    void Awake()
    {
        m_inst = this;
    }

    /// <summary>
    /// Must be run with StartCoroutine. Bundles from a previous run are unloaded first, then the
    /// local list and version are read, the server list is fetched only when it is newer, and each
    /// file entry is loaded or downloaded. The callback receives Success or the last error
    /// recorded.
    /// </summary>
    public IEnumerator CoUpdateResource(string assetBundleURL, Callback callback)
    {
    #region LocalizeAcceleration
        ResourceUpdateLog.Inst.ClearLog();
        ResourceUpdateLog.Inst.AddLog(string.Format("Start ResourceUpdate:{0}", assetBundleURL));
        System.DateTime timeStart = System.DateTime.Now;
    #endregion

        RetCode ret = RetCode.Success;
        // Releases the bundles already registered, so the same files can be loaded again below
        // without clashing with those still in memory.
        ResourceManager.Inst.UnloadAssetBundles();

        string AssetBundlesFileListPath = Application.persistentDataPath + "/" + ResourceVersion.Inst.AssetBundleFileName;
        string AssetBundlesFileListFolder = Application.persistentDataPath;

        Debug.Log(string.Format("[ResourceUpdate] Asset Bundles File List Path : {0}", AssetBundlesFileListPath));
        ResourceUpdateLog.Inst.AddLog(string.Format("Asset Bundles File List Path : {0}", AssetBundlesFileListPath));
        ResourceUpdateLog.Inst.AddLog(string.Format("Server Resource : {0}/{1}", ResourceVersion.Inst.folderVersionByServer, ResourceVersion.Inst.versionByServer));

        // Defaults used when no local list exists or it has no version node: version 0 and an
        // empty folder.
        int localResourceVersion = 0;
        string localResourceFolder = string.Empty;

        XmlDocument xmlLocal = null;
        XmlDocument xmlUpdate = null;

        if (File.Exists(AssetBundlesFileListPath))
        {
            Debug.Log(string.Format("[ResourceUpdate] Load : {0}", AssetBundlesFileListPath));

            xmlLocal = HelpXml.Load(AssetBundlesFileListPath);
            if (xmlLocal != null)
            {
                XmlNode version = xmlLocal.SelectSingleNode("assetbundles/version");
                if (version != null)
                {
                    localResourceVersion = version.GetAttrValue("resource").ToInt();
                    localResourceFolder = version.GetAttrValue("resourcefolder");

                    ResourceUpdateLog.Inst.AddLog(string.Format("Local DownXml : {0}/{1}", localResourceFolder, localResourceVersion));
                }
            }
        }

        // When the server folder differs from the local one, the local version becomes -1 so that
        // any server version forces a download. For example, local "a"/12 against server "b"/5
        // gives 5 > -1, and the list is updated.
        if (ResourceVersion.Inst.folderVersionByServer != localResourceFolder)
        {
            localResourceVersion = -1;
        }

        Debug.Log(string.Format("[ResourceUpdate] Resource Update : Version {0}->{1}", localResourceVersion, ResourceVersion.Inst.versionByServer));
        ResourceUpdateLog.Inst.AddLog(string.Format("Resource Update : Version {0}->{1}", localResourceVersion, ResourceVersion.Inst.versionByServer));

        // The list is downloaded only when the server version is strictly newer; an equal version
        // reuses the local XML.
        if(ResourceVersion.Inst.versionByServer > localResourceVersion)
        {
            // Update
            string URLUpdate = string.Format("{0}{1}{2}", assetBundleURL, ResourceVersion.Inst.ResourceListPathByServer, ResourceVersion.Inst.AssetBundleFileName);

            Debug.Log(string.Format("[ResourceUpdate] Asset Bundles File List URL : {0}", URLUpdate));
            ResourceUpdateLog.Inst.AddLog(string.Format("Asset Bundles File List URL : {0}", URLUpdate));

            WWW wwwUpdate = new WWW(URLUpdate);
            yield return wwwUpdate;

            if (wwwUpdate.error != null)
            {
                Debug.LogError(string.Format("[ResourceUpdate] Load Error!! : {0}", URLUpdate));
                ResourceUpdateLog.Inst.AddLog(string.Format("[ResourceUpdate] Load Error!! : {0}", URLUpdate));
                ret = RetCode.ErrDownXml;
            }
            else
            {
                xmlUpdate = new XmlDocument();
                // With no resolver, DTDs and other external references in the downloaded list are
                // not fetched while it is parsed.
                xmlUpdate.XmlResolver = null;
                try
                {
                    // Trimmed so that leading whitespace or stray newlines around the XML do not
                    // make LoadXml throw.
                    xmlUpdate.LoadXml(wwwUpdate.text.Trim());
                }
                catch (XmlException)
                {
                    Debug.LogError(string.Format("[ResourceUpdate] Parse Error!! : {0}", URLUpdate));
                    ResourceUpdateLog.Inst.AddLog(string.Format("[ResourceUpdate] Parse Error!! : {0}", URLUpdate));
                    ret = RetCode.ErrDownXml;
                }
            }
        }

        if (ret == RetCode.Success)
        {
            XmlDocument xmlAssetBundlesList = null;
            // Uses the same comparison as the download step, so this chooses the freshly parsed
            // list or the local one. If neither exists, nothing is loaded and ret stays Success.
            if (ResourceVersion.Inst.versionByServer > localResourceVersion)
            {
                xmlAssetBundlesList = xmlUpdate;
                ResourceVersion.Inst.version = ResourceVersion.Inst.versionByServer;
            }
            else
            {
                xmlAssetBundlesList = xmlLocal;
                ResourceVersion.Inst.version = localResourceVersion;
            }
            
            if (xmlAssetBundlesList != null)
            {
                XmlNodeList nodeList = xmlAssetBundlesList.SelectNodes("assetbundles/file");
                ResourceUpdateLog.Inst.AddLog(string.Format("FileList in Xml Count : {0}", nodeList.Count));
                for(int i = 0 ; i < nodeList.Count ; ++i)
                {
                    ResourceUpdateLog.Inst.AddLog("--------------------------------------------");
                    var node = nodeList[i];
                    var name = node.GetAttrValue("name");
                    var bundlename = node.GetAttrValue("bundlename");
                    var version = node.GetAttrValue("version").ToInt();
                    // The CRC goes to LoadFromFile, which rejects a file whose content does not
                    // match; a value of 0 skips the check.
                    var crc = node.GetAttrValue("crc").ToUInt();

                    if (!Directory.Exists(AssetBundlesFileListFolder))
                    {
                        Directory.CreateDirectory(AssetBundlesFileListFolder);
                    }

                    // Skips any entry whose bundlename resolves outside the persistent data
                    // folder, such as "../x", and marks the whole update as failed.
                    if (!IsInsideFolder(AssetBundlesFileListFolder, bundlename))
                    {
                        ret = RetCode.ErrLoadAssetBundle;
                        ResourceUpdateLog.Inst.AddLog(string.Format("{0:00} : Load Error({1})", i, name));
                        continue;
                    }

                    AssetBundle bundle = null;
                    // Up to three attempts. Each one tries the local file first and, if that
                    // fails, downloads and overwrites it for the next attempt. A missing or stale
                    // file therefore costs one download and a second load.
                    int tryCount = 3;
                    while (bundle == null && tryCount > 0)
                    {
                        string filePath = string.Format("{0}/{1}", AssetBundlesFileListFolder, bundlename);
                        // The bundle may sit in a subfolder, which must exist before FileStream
                        // with FileMode.Create can write the downloaded file there.
                        string fileFolder = string.Format("{0}/{1}", AssetBundlesFileListFolder, Path.GetDirectoryName(bundlename));

                        if(!Directory.Exists(fileFolder))
                        {
                            Directory.CreateDirectory(fileFolder);
                        }

                        // Returns null when the file is missing, unreadable or fails the CRC
                        // check, which leads to the download branch.
                        bundle = AssetBundle.LoadFromFile(filePath, crc);
                        if (bundle != null)
                        {
                            ResourceUpdateLog.Inst.AddLog(string.Format("{0:00} : LoadFromFile({1},{2})", i, filePath, crc));
                        }
                        else
                        {
                            // Update
                            string URLUpdate = string.Format("{0}{1}{2}", assetBundleURL, ResourceVersion.Inst.ResourceUpdatePath, bundlename);

                            UnityWebRequest request = UnityWebRequest.Get(URLUpdate);
                            yield return request.Send();
                            
                            if (request.isError)
                            {
                                Debug.LogError("[ResourceUpdate] URL Request Error!! " + URLUpdate);
                                ResourceUpdateLog.Inst.AddLog(string.Format("{0:00} : Download Error({1})", i, URLUpdate));
                                // The error code stays set even if a later attempt loads the
                                // bundle, so the whole update still reports failure.
                                ret = RetCode.ErrDownAssetBundle;
                            }
                            else
                            {
                                FileStream fs = new FileStream(filePath, System.IO.FileMode.Create);
                                // Writes exactly the number of bytes received, replacing any
                                // earlier file at this path.
                                fs.Write(request.downloadHandler.data, 0, (int)request.downloadedBytes);
                                fs.Close();

                                ResourceUpdateLog.Inst.AddLog(string.Format("{0:00} : Download Ok({1})", i, URLUpdate));
                                ResourceUpdateLog.Inst.AddLog(string.Format("{0:00} : -> SaveFile({1})", i, filePath));
                            }
                        }

                        tryCount--;
                        // Waits one frame between attempts, which spreads the loading and
                        // downloading work over frames.
                        yield return null;
                    }

                    if (bundle == null)
                    {
                        ret = RetCode.ErrLoadAssetBundle;

                        ResourceUpdateLog.Inst.AddLog(string.Format("{0:00} : Load Error({1})", i, name));
                    }
                    else
                    {
                        // The key is the bundle path without its extension. For example,
                        // "ui/atlas/main.unity3d" gives "ui/atlas/main", and a name with no
                        // folder, such as "main.unity3d", gives "/main".
                        string resKey = Path.GetDirectoryName(bundlename) + "/" + Path.GetFileNameWithoutExtension(bundlename);
                        ResourceManager.Inst.AddAssetBundleList(name, resKey, version, bundle);

                        ResourceUpdateLog.Inst.AddLog(string.Format("{0:00} : AddAssetBundleList({1}, {2})", i, name, resKey));

                        Debug.Log(string.Format("[ResourceUpdate] Loading!! ({0}, {1}, {2}, {3})", name, resKey, version, crc));
                    }
                }

                ResourceUpdateLog.Inst.AddLog("--------------------------------------------");

                // A single failed entry discards every bundle loaded in this pass, so no partial
                // set stays registered.
                if (ret != RetCode.Success)
                {
                    ResourceManager.Inst.UnloadAssetBundles();
                    Debug.LogError("[ResourceUpdate] Update Fail!!");
                    ResourceUpdateLog.Inst.AddLog("Resource Update Failed!!");
                }
                else
                {
                    Debug.Log(string.Format("[ResourceUpdate] Add Asset Bundle List Count : {0}", ResourceManager.Inst.GetAssetBundleListCount()));
                    ResourceUpdateLog.Inst.AddLog(string.Format("ResourceUpdate LoadAll Count : {0}", ResourceManager.Inst.GetAssetBundleListCount()));

                    // The list is saved only after a successful update that used the downloaded
                    // XML. A failed update keeps the old local list, so the next run compares
                    // versions and downloads it again.
                    if (ResourceVersion.Inst.versionByServer > localResourceVersion)
                    {
                        if (!Directory.Exists(AssetBundlesFileListFolder))
                        {
                            Directory.CreateDirectory(AssetBundlesFileListFolder);
                        }
                        xmlAssetBundlesList.Save(AssetBundlesFileListPath);
                    }
                    
                    // Runs only after all bundles are registered with ResourceManager.
                    ReloadResource();

                }
            }
        }

        Debug.LogWarning(string.Format("##Check LoginTime: Update Resource ({0})", (System.DateTime.Now - timeStart).TotalMilliseconds.ToString()));

        ResourceUpdateLog.Inst.AddLog(string.Format("ResourceUpdate LoadingTime:{0}ms", (System.DateTime.Now - timeStart).TotalMilliseconds.ToString()));

        // One more frame passes before the callback runs.
        yield return null;

        if (callback != null)
        {
            callback(ret);
        }
    }

    /// <summary>
    /// Resolves both paths to absolute form and checks the prefix. With folder "/data", the
    /// relative path "sub/a" gives "/data/sub/a", which passes, while "../x" gives "/x", which
    /// fails. Appending a separator to the base stops "/data2/..." from matching "/data".
    /// </summary>
    private static bool IsInsideFolder(string folder, string relativePath)
    {
        string basePath = Path.GetFullPath(folder).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(string.Format("{0}/{1}", folder, relativePath));
        return fullPath.StartsWith(basePath, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Reloads CSV tables first, then localization.
    /// </summary>
    void ReloadResource()
    {
        CSVManager.Inst.Reload();
        ExLocalization.Instance.Reload();
    }
}
