using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System;
using System.Xml;
using UnityEngine.Networking;
using System.Text;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using BaseFramework;

public class AssetMgr
{
    private static HashMap<string, FileVdataInfo> fileVdataMap = new HashMap<string, FileVdataInfo>();

    public static AppView LoadMonoBehaviour = null;//继承MonoBehaviour的对象，可以开启协成什么的

    private static XmlDocument ComFigXml = null;//客户端XML文件对象
    public static long allsize = 0;//要下载文件的总字节
    public static long downSize = 0;
    private static List<string> downloadFiles = new List<string>();
    private static List<string> updateFiles = null;
    private static HashMap<string, string> remoteMd5Map = new HashMap<string, string>();
    private static int cUpdataIndex = 0;
    private static int initLuaSize = 0;
    public static bool isLuaUpdate = false;
    public static HashMap<string, bool> zipTypeRes = new HashMap<string, bool>();
   

    private static AssetBundle FontsAssetBundle = null;//联网加载字体


   private static Action InitComfun = null;
    public static byte[] fileByte;
    //联网服务器的AssetBundle加载
    private static AssetBundle LuaTempAssetBundle = null;
    private static AssetBundle ProtosAssetBundle = null;
    private static Dictionary<string, LoaderBytesVO> ModelDic = new Dictionary<string, LoaderBytesVO>();
    private static Dictionary<string, List<Action<LoaderBytesVO>>> modelComFunDic = new Dictionary<string, List<Action<LoaderBytesVO>>>();
    private static HashMap<string, LoaderBytesVO> AllLoaderMap = new HashMap<string, LoaderBytesVO>();
    public static HashMap<string, LoaderBytesVO> AllResMap = new HashMap<string, LoaderBytesVO>();

    public static string GetWWWStreamingAssetsPath()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        return Application.streamingAssetsPath + "/";//安卓的路径自带jar:file://
#elif UNITY_ANDROID || !UNITY_EDITOR
        return "file://" + Application.streamingAssetsPath + "/";
#else
        return "file:///" + Directory.GetParent(Application.streamingAssetsPath).FullName + "/StreamingAssets/";
#endif
    }

    public static string random;

    /// <summary>
    /// 初始化加载
    /// </summary>
    public static void Init(AppView monoBehaviour, Action comfun)
    {
        InitComfun = comfun;
        LoadMonoBehaviour = monoBehaviour;


        string xmlpath = Application.streamingAssetsPath + "/";
        if (xmlpath != "")
        {
            xmlpath += "comfig/";
            xmlpath = FormatPath(xmlpath);
            if (Directory.Exists(xmlpath))
            {

                LoadXmlCom(File.ReadAllBytes(xmlpath + "Server.xml"));
                return;
            }
            else
            {
                Debug.Log("StreamingAssets下找不到" + xmlpath);
            }
        }

        InitLoadFiles();
    }



    private static void LoadXmlError(LoaderBytesVO loader)
    {
        Debug.Log("加载本地Server.xml出错" + loader.resPath);
        InitLoadFiles();
    }

    //从本地StreamingAssets/Server.xml加载数据
    private static void LoadXmlCom(object data)
    {
        SetComfigXml(data as byte[]);
        InitLoadFiles();
    }

    //加载远程Server.xml
    private static void LoadXmlCom2(LoaderBytesVO loader)
    {
        if (loader.data != null)
        {
            SetComfigXml(loader.data as byte[]);
        }
        LoadLua();
    }





    private static void SetComfigXml(byte[] bytes)
    {
        Debug.Log("load Server.xml end!");
        if (bytes == null)
        {
            return;
        }
        XmlDocument xml = new XmlDocument();
        xml.LoadXml(Encoding.UTF8.GetString(bytes, 0, bytes.Length));
        ComFigXml = xml;
        string sip = xml.GetElementsByTagName("ip").Item(0).InnerText;
        string sport = xml.GetElementsByTagName("port").Item(0).InnerText;
        string surl = xml.GetElementsByTagName("WebUrl").Item(0).InnerText;

        Debug.Log(" AppConst.WebIP" + AppConst.WebIP);
        string pt = "";
#if UNITY_ANDROID && !UNITY_EDITOR
        pt = "Android/";
#elif UNITY_IOS && !UNITY_EDITOR
        pt = "iOS/";
#else
        pt = "Windows/";
#endif
        surl = surl + pt;
        AppConst.WebUrl = surl;

        Debug.Log("WebUrl:===" + surl);
    }

    //获取配置参数
    public static string GetComfigXml(string stName)
    {
        if (ComFigXml == null)
        {
            return "";
        }
        XmlNodeList namelist = ComFigXml.GetElementsByTagName(stName);
        if (namelist == null)
        {
            return "";
        }
        XmlNode nameNode = namelist.Item(0);
        if (nameNode == null)
        {
            return "";
        }
        return nameNode.InnerText;
    }




    public static void InitLoadFiles()
    {
        AppConst.WebUrl = FormatPath(AppConst.WebUrl);

        // Download the table, version number
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("cmdid", "1009");
        data.Add("platform", Application.platform.ToString());
        string ss = "";
        if (AppConst.isHttps)
        {
            ss = "https://" + AppConst.WebIP + ":" + (AppConst.WebPort + 20000) + "/";
        }
        else
        {
            ss = "http://" + AppConst.WebIP + ":" + AppConst.WebPort + "/";
        }

        HttpManager.mgr.HttpRequest(1, ss, data, (state, str) =>
        {
            if (state == "0")
            {
                Debug.Log(str + "==请求出错了:" + state + "==");
                StaticLoadingResWin.instance.Show();
                StaticLoadingResWin.instance.OnUpdateFailed("");
            }
            else
            {
                Debug.Log(str + "==请求结果:");
                 string[] arr = string.Concat((JsonConvert.DeserializeObject<Dictionary<string, object>>(str))["value"]).Split('_');
                string ver = Application.version;
                if (arr[0] == ver)
                {
                    AppConst.isHH = true;
                }
                if (!AppConst.isHH)
                {
                    if (arr.Length > 1)
                    {
                        string isup = arr[1];
                        if (isup == "1")
                        {
                            AppConst.DynamicUpdate = true;
                            AppConst.isLoadFile = true;
                        }
                        else if (isup == "2")
                        {
                            AppConst.DynamicUpdate = false;
                            AppConst.isLoadFile = false;
                        }
                        if (arr.Length > 2)
                        {
                            AppConst.loginUiType = int.Parse(arr[2]);
                        }
                    }
                }
                LoadUpdateFiles();
            }
        });
    }

    private static void LoadUpdateFiles()
    {
        fileVdataMap.Clear();
        if (AppConst.UpdateMode)
        {
            if (AppConst.isWeb || AppConst.isHH)
            {
                string random1 = DateTime.Now.ToString("yyyyMMddHHmmss");
                string filelist = "files.txt";
                Debug.Log("LoadUpdate" + filelist);

                LoaderBytesVO tloader = LoadWeb(filelist, random1, typeof(TextAsset), LoadFilesCom, null);
                if (tloader != null)
                {
                    StaticLoadingWin.instance.ShowUI("Loadfiles", tloader, 50);
                }
            }
            else
            {
                StaticLoadingResWin.instance.ShowUI("正在检查更新文件", 50);
                ShowLogoWin.SetIndex();
                CheckUpdateResource();
            }
        }
        else
        {
            UIMgr.Init();
            LoadXml();
        }
    }

    private static void LoadFilesCom(LoaderBytesVO loader)
    {
        fileVdataMap.Clear();
        SetFileMap(loader.GetWebText());
        if (AppConst.isHH)
        {
            LoadTtfCom(null);
        }
        else
        {
            string ttfstr = "fonts.unity3d";
            string v = "";
            FileVdataInfo fv = GetFileBundleInfoAllName(ttfstr);
            if (fv != null)
            {
                v = fv.vData;
            }
            LoaderBytesVO tloader = LoadWeb(ttfstr, v, typeof(AssetBundle), LoadTtfCom, null);
            if (tloader != null)
            {
                StaticLoadingWin.instance.ShowUI("Loadfonts", tloader, 50);
            }
        }
    }

    public static void CheckUpdateResource()
    {
        if (AppConst.isWeb)
        {
            return;
        }
        LoadMonoBehaviour.StartCoroutine(OnUpdateResource());
    }

    static IEnumerator OnUpdateResource()
    {
        allsize = 0;
        downSize = 0;
        string message = "正在校验资源更新列表";
        StaticLoadingResWin.instance.ShowMessage(message);

        downloadFiles.Clear();
        string dataPath = Util.DataPath;
        string url = AppConst.WebUrl;

        random = DateTime.Now.ToString("yyyyMMddHHmmss");
        random = "?v=" + random;
        string listUrl = url + "files.txt" + random;
        Debug.Log("LoadUpdate---->>>" + listUrl);
        UnityWebRequest www = UnityWebRequest.Get(listUrl);
        yield return www.SendWebRequest();

        while (!www.isDone)
        {
            StaticLoadingResWin.instance.SetBarValue(www.downloadProgress * 100);
            yield return 1;
        }

        if (www.isNetworkError || www.isHttpError)
        {
            www.Dispose();
            StaticLoadingResWin.SetIndex();
            StaticLoadingResWin.instance.OnUpdateFailed(listUrl);
            yield break;
        }

        if (www.isDone)
        {

            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }
            string tempFilePath = Util.DataPath + "files-temp.txt";
            fileByte = www.downloadHandler.data;

            bool checkNext = false;
            if (!File.Exists(tempFilePath))
            {
                checkNext = true;
            }
            else
            {
                string tempMd5 = Util.md5file(tempFilePath);
                string filesMd5 = Util.md5Byte(fileByte);
                if (tempMd5.Equals(filesMd5))
                {
                    fileByte = null;
                    Debug.Log("files-temp:::" + filesMd5);
                }
                else
                {
                    checkNext = true;
                }
            }
            updateFiles = new List<string>();

            remoteMd5Map.Clear();
            string filesText = www.downloadHandler.text;
            www.Dispose();
            SetFileMap(filesText);

            if (checkNext)
            {
                string[] files = filesText.Split('\n');
                message = "资源更新列表校验完成";
                StaticLoadingResWin.instance.ShowMessage(message);

                string vline = files[0]; //第一个元素是版本号
                int fstart = 0;
                string[] vs = vline.Split('|');
                if (vs[0] == "BundleVersion")
                {
                    AppConst.DownUrl = vs[2];

                    if (vs.Length > 3)
                    {
                        AppConst.OfficialUrl = vs[3];
                    }
                    fstart++;
                    string cver = Application.version;
                    if (cver != vs[1])
                    {
                        string[] vc = cver.Split('.');
                        string[] vc2 = vs[1].Split('.');
                        if (vc.Length != vc2.Length)
                        {
                            StaticLoadingResWin.SetIndex();
                            StaticLoadingResWin.instance.OnUpdateErrFailed("版本号不对应,请下载最新app");
                            yield break;
                        }
                        for (int fvr = 0; fvr < vc.Length; fvr++)
                        {
                            int fvc = 0;
                            int fvc2 = 0;
                            int.TryParse(vc[fvr], out fvc);
                            int.TryParse(vc2[fvr], out fvc2);
                            if (fvc2 > fvc)
                            {
                                StaticLoadingResWin.SetIndex();
                                StaticLoadingResWin.instance.OnUpdateErrFailed("版本号不对应,请下载最新app");
                                yield break;
                            }
                            if (fvc2 < fvc)
                            {
                                break;
                            }

                        }
                    }
                }
                if (AppConst.DynamicUpdate)
                {
                    UIMgr.Init();
                    LoadXml();
                    yield break;
                }

                for (int i = fstart; i < files.Length; i++)
                {
                    if (!string.IsNullOrEmpty(files[i]))
                    {
                        string[] keyValue = files[i].Split('|');
                        string f = keyValue[0];

                        if (f.IndexOf(".manifest")>0)
                        {
                            continue;
                        }
         
                        string localfile = (dataPath + f).Trim();
                        if (!IsUnderFolder(localfile, dataPath))
                        {
                            Debug.LogError("files.txt中的路径无效==" + f);
                            continue;
                        }
                        string path = Path.GetDirectoryName(localfile);
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        bool canUpdate = !File.Exists(localfile);
                        if (!canUpdate)
                        {
                            string remoteMd5 = keyValue[1].Trim();
                            string localmd5 = Util.md5file(localfile);
                            canUpdate = !remoteMd5.Equals(localmd5);
                            if (canUpdate)
                            {
                                File.Delete(localfile);
                            }
                        }
                        if (canUpdate)
                        {
                            allsize += long.Parse(keyValue[2]);
                            updateFiles.Add(files[i]);
                            Debug.Log("要下载的==" + localfile);
                            string val = keyValue[1].Trim();
                            remoteMd5Map.Put(localfile, val);
                        }
                    }
                }

            }
            if (AppConst.DynamicUpdate)
            {
                UIMgr.Init();
                LoadXml();
                yield break;
            }
            DownloadUpdata(dataPath, random);
        }
    }

    private static bool IsUnderFolder(string file, string folder)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
        {
            root += Path.DirectorySeparatorChar;
        }
        string full = Path.GetFullPath(file);
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    private static void SetFileMap(string filesText)
    {
        string[] files = filesText.Split('\n');
        for (int t = 0; t < files.Length; t++)
        {
            if (!string.IsNullOrEmpty(files[t]))
            {
                string[] keyValue = files[t].Split('|');
                FileVdataInfo fi = new FileVdataInfo();
                if (keyValue != null && keyValue.Length > 1)
                {
                    fi.bundleName = keyValue[0];
                    fi.vData = keyValue[1];
                    if (keyValue.Length > 2)
                    {
                        fi.size = keyValue[2];
                    }
                    string fkey = fi.bundleName.Split('.')[0];
                    fkey = fkey.ToLower();
                    fileVdataMap.Put(fkey, fi);
                }
            }
        }
    }

    static void DownloadUpdata(string dataPath, string random)
    {
        string showAllSize = Util.CountSize(allsize);
        cUpdataIndex = 0;//LuaTemp Xml Server
        initLuaSize = 0;
        if (updateFiles != null && updateFiles.Count > 0)
        {
            List<string> updateFilesSF = new List<string>();
            for (int i = 0; i < updateFiles.Count; i++)
            {
                string fu = updateFiles[i];
                if (fu.Contains("luatemp") || fu.Contains("protos.bytes") || fu.Contains("Server.xml"))
                {
                    initLuaSize++;
                    updateFilesSF.Insert(0, fu);
                }
                else
                {
                    updateFilesSF.Add(fu);
                }
            }
            updateFiles = updateFilesSF;
        }
        if (allsize > 0)
        {
            StaticLoadingResWin.SetIndex();
            StaticLoadingResWin.instance.ShowSize(showAllSize);
            //记住网络状态
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                //网络变化,需要确认
                //检查允许更新完了可以更新
                StaticLoadingResWin.instance.UpdateAllSize(showAllSize);
                return;
            }
        }
        BeginDownload();
    }


    static bool IsDownOK(string file)
    {
        return downloadFiles.Contains(file);
    }

    public static void BeginDownload()
    {
        string dataPath = Util.DataPath;
        int length = 0;
        if (updateFiles != null)
        {
            length = updateFiles.Count;
        }
        if (!isLuaUpdate && cUpdataIndex >= initLuaSize)//熙更新Lua完毕继续
        {
            StaticLoadingResWin.instance.ShowMessage("快速更新中!!");
            LoadXml();
            return;
        }
        if (cUpdataIndex >= length)//全部更新完毕
        {
            remoteMd5Map.Clear();
            if (fileByte != null)
            {
                File.WriteAllBytes(Util.DataPath + "files-temp.txt", fileByte);
            }
            StaticLoadingResWin.instance.ShowMessage("更新完成!!");
            AppView.OnResAllUpdateCom();
            return;
        }


        //下载
        string fileUrl = updateFiles[cUpdataIndex];
        cUpdataIndex++;
        if (string.IsNullOrEmpty(fileUrl))
        {
            BeginDownload();
            return;
        }
        string[] keyValue = fileUrl.Split('|');
        string filename = keyValue[0];
        string localfile = (dataPath + filename).Trim();
        if (!IsUnderFolder(localfile, dataPath))
        {
            Debug.LogError("files.txt中的路径无效==" + filename);
            BeginDownload();
            return;
        }

        string file = AppConst.WebUrl + keyValue[0] + random;
        Debug.Log("正在下载文件>>>" + file);
        string showtext = "正在下载第" + cUpdataIndex.ToString() + "/" + length + "个文件";
        StaticLoadingResWin.instance.ShowMessage(showtext);
        LoaderBytesVO t = DownloadRes(file, localfile, OnDownloadCompleted);
        StaticLoadingResWin.instance.ShowProgress(t);
    }

    private static void OnDownloadCompleted(LoaderBytesVO loader)
    {
        UnityWebRequest r1 = loader.data as UnityWebRequest;
        File.WriteAllBytes(loader.resName, r1.downloadHandler.data);
        if (remoteMd5Map.ContainsKey(loader.resName))
        {
            string remoteMd5 = remoteMd5Map.Get(loader.resName);
            string cmd5 = Util.md5file(loader.resName);
            if (remoteMd5 != cmd5)
            {
                fileByte = null;//下载失败就不保存files-temp
                StaticLoadingResWin.instance.OnUpdateFailed("");
                return;
            }
        }

        if (zipTypeRes.Count > 0)
        {
            foreach (string skkey in zipTypeRes.Keys)
            {
                if (loader.resName.IndexOf(skkey) != -1)
                {
                    zipTypeRes.Put(skkey, true);
                }
            }
        }
        downloadFiles.Add(loader.resPath);
        loader.Dispose();
        BeginDownload();
    }

    public static Font GetFonts(string fontName)
    {
        Font font;
        if (FontsAssetBundle == null)
        {
            font = Resources.Load("Fonts/" + fontName, typeof(Font)) as Font;
        }
        else
        {
            font = FontsAssetBundle.LoadAsset<Font>("Assets/Resources/Fonts/" + fontName + ".TTF");
        }
        return font;
    }

    private static void LoadTtfCom(LoaderBytesVO loader)
    {

        if (loader!=null)
        {
            FontsAssetBundle = loader.data as AssetBundle;
        }
        UIMgr.Init();
        LoadXml();
    }


    //获取文件夹信息
    public static FileVdataInfo GetFileBundleInfo(string pathName)
    {
        string fileKey = pathName.ToLower();
        fileKey = fileKey.Replace("/", "@");
        if (!fileVdataMap.ContainsKey(fileKey))
        {
            return null;
        }
        return fileVdataMap[fileKey];
    }

    //获取文件夹信息
    public static FileVdataInfo GetFileBundleInfoAllName(string pathName)
    {
        string fileKey = pathName.Split('.')[0];
        return GetFileBundleInfo(fileKey);
    }


    #region//初始化下载资源//

    private static void LoadXml()
    {
        Debug.Log("load Xml!");
        if (AppConst.UpdateMode && !AppConst.isHH)
        {
            string xmlStr = "Server.xml";
            if (AppConst.isWeb || AppConst.DynamicUpdate)
            {
                FileVdataInfo fv = GetFileBundleInfoAllName(xmlStr);
                if (fv != null)
                {
                    LoaderBytesVO tloader = LoadWeb(fv.bundleName, fv.vData, typeof(TextAsset), LoadXmlCom2, null, LoadXmlError2);
                    if (tloader != null)
                    {
                        GameFGUI<LoadingWin>.instance.ShowUI("正在加载配置数据。。。", tloader, 50);
                    }
                }
                else
                {
                    LoadLua();
                }
            }
            else
            {
                LoaderBytesVO tloader = LoadDataPath(xmlStr, xmlStr, typeof(TextAsset), LoadXmlCom2);
                if (tloader == null)
                {
                    LoadLua();
                }
            }
        }
        else
        {
            LoadLua();
        }
    }

    private static void LoadXmlError2(LoaderBytesVO loader)
    {
        Debug.Log("加载网络Server.xml出错" + loader);
        LoadLua();
    }

    private static void LoadLua()
    {
        if (AppConst.UpdateMode)
        {
            string pName = "luatemp.bytes";
            if (AppConst.isHH)
            {
                LoadDataPath(pName, pName, typeof(AssetBundle), LoadLuaCom);
            }
            else if (AppConst.isWeb || AppConst.DynamicUpdate)
            {
                FileVdataInfo fv = GetFileBundleInfoAllName(pName);
                if (fv != null)
                {
                    LoaderBytesVO tloader = LoadWeb(fv.bundleName, fv.vData, typeof(AssetBundle), LoadLuaCom);
                    if (tloader != null)
                    {
                        GameFGUI<LoadingWin>.instance.ShowUI("正在加载脚本数据。。。", tloader, 50);
                    }
                }
            }
            else
            {
                LoadDataPath(pName, pName, typeof(AssetBundle), LoadLuaCom);
            }
        }
        else
        {
            LoadProtos();
        }
    }



    private static void LoadProtos()
    {
        if (AppConst.UpdateMode)
        {
            string pName = "protos.bytes";
            if (AppConst.isHH)
            {
                LoadDataPath(pName, pName, typeof(AssetBundle), LoadProtosCom);
            }
            else if (AppConst.isWeb || AppConst.DynamicUpdate)
            {
                FileVdataInfo fv = GetFileBundleInfoAllName(pName);
                if (fv != null)
                {
                    LoaderBytesVO tloader = LoadWeb(fv.bundleName, fv.vData, typeof(AssetBundle), LoadProtosCom);
                    if (tloader != null)
                    {
                        GameFGUI<LoadingWin>.instance.ShowUI("正在加载协议数据。。。", tloader, 50);
                    }
                }
            }
            else
            {
                LoadDataPath(pName, pName, typeof(AssetBundle), LoadProtosCom);
            }
        }
        else
        {
            InitComfun();
        }
    }

    private static void LoadLuaCom(LoaderBytesVO loader)
    {
        Debug.Log("load luatemp end!");
        LuaTempAssetBundle = loader.data as AssetBundle;
        LoadProtos();
    }
    public static TextAsset GetWWWLua(string luaPath)
    {
        return LuaTempAssetBundle.LoadAsset<TextAsset>("Assets/LuaTemp/" + luaPath + ".bytes");
    }

    private static void LoadProtosCom(LoaderBytesVO loader)
    {
        Debug.Log("load Protos end!");
        ProtosAssetBundle = loader.data as AssetBundle;
        InitComfun();
    }

    public static byte[] GetWWWProto(string protoPath)
    {
        TextAsset tase = null;
        if(ProtosAssetBundle==null || AppConst.DebugMode)
        {
            tase = Resources.Load(protoPath, typeof(TextAsset)) as TextAsset;
        }
        else
        {
            tase = ProtosAssetBundle.LoadAsset<TextAsset>("Assets/Resources/" + protoPath + ".bytes");
        }

        return tase.bytes;
    }


    #endregion


    public static string FormatPath(string path)
    {
        if (string.IsNullOrEmpty(path)) return "";
        return path.Replace('\\', '/');
    }

    public static void LoadAndSetSprite(string path, object sprite)
    {
        Load(path, typeof(Sprite), LoadSpriteCom, sprite);
    }

    private static void LoadSpriteCom(LoaderBytesVO loaderBytesVO)
    {
        if (loaderBytesVO.target != null && loaderBytesVO.data != null)
        {
            if (loaderBytesVO.target is UnityEngine.UI.Image)
            {
                if (loaderBytesVO.data is Sprite)
                {
                    try
                    {
                        (loaderBytesVO.target as UnityEngine.UI.Image).overrideSprite = (Sprite)loaderBytesVO.data;
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex + "_" + loaderBytesVO.resName);
                    }
                        }
                        else
                        {
                            Debug.LogError(loaderBytesVO.resName + "_不是Sprite类型_" + loaderBytesVO.data);
                            return; 
                        }
            }
            else if (loaderBytesVO.target is FairyGUI.GObject) {
                if (loaderBytesVO.data is Sprite)
                {
                    try
                    {
                        if (loaderBytesVO.target is FairyGUI.GLoader)
                        {
                            (loaderBytesVO.target as FairyGUI.GLoader).texture = new FairyGUI.NTexture(((Sprite)loaderBytesVO.data).texture);
                        }
                        else if (loaderBytesVO.target is FairyGUI.GImage)
                        {
                            (loaderBytesVO.target as FairyGUI.GImage).texture = new FairyGUI.NTexture(((Sprite)loaderBytesVO.data).texture);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex + "_" + loaderBytesVO.resName);
                    }
                }
                else
                {
                    Debug.LogError(loaderBytesVO.resName + "_不是Sprite类型_" + loaderBytesVO.data);
                }
            
            }
        }
    }

    public static void LoadModel(string path, Action<LoaderBytesVO> callback = null)
    {
        LoaderBytesVO loaderBytesVO = null;
        string resName = path ;
        if (ModelDic.ContainsKey(resName))
        {
            loaderBytesVO = ModelDic[resName];
            if (callback != null)
            {
                callback(loaderBytesVO);
            }
            return;
        }
        else
        {
            List<Action<LoaderBytesVO>> listCallback = null;
            if (modelComFunDic.ContainsKey(resName))
            {
                listCallback = modelComFunDic[resName];
                if (callback != null)
                {
                    listCallback.Add(callback);
                }
                return;
            }
            else
            {
                listCallback = new List<Action<LoaderBytesVO>>();
                modelComFunDic[resName] = listCallback;
                if (callback != null)
                {
                    listCallback.Add(callback);
                }
            }
            Load(path, typeof(GameObject), LoadModelCom);
        }
    }
    private static void LoadModelCom(LoaderBytesVO loaderBytesVO)
    {
        string resName = loaderBytesVO.resName;
        ModelDic[resName] = loaderBytesVO;
        List<Action<LoaderBytesVO>> listCallback = modelComFunDic[resName];
        modelComFunDic.Remove(resName);
        for (int a = 0; a < listCallback.Count; a++)
        {
            listCallback[a](loaderBytesVO);
        }
    }
    public static void ClearModel()
    {
        ModelDic.Clear();
    }
    //下载文件
    public static LoaderBytesVO DownloadRes(string url, string file, Action<LoaderBytesVO> callback = null)
    {
        return LoaderBytesVO.DownLoad(url, file, callback);
    }
    //从本地加载
    public static LoaderBytesVO LoadDataPath(string urlName, string pathName, Type type, Action<LoaderBytesVO> callback = null, object target = null)
    {
        string dataPath = Util.DataPath;
        if (AppConst.isHH)
        {
            dataPath = Application.streamingAssetsPath + "/";
        }
        string file = dataPath + urlName;
        Debug.Log("LoadDataPath==" + file);
        bool isBundle = typeof(AssetBundle) == type || typeof(GameObject) == type || typeof(Scene) == type;
        bool inPackage = false;
#if UNITY_ANDROID && !UNITY_EDITOR
        //安卓包里的文件File.Exists找不到, AssetBundle.LoadFromFile能直接读
        inPackage = AppConst.isHH && isBundle;
#endif
        if (!inPackage && !File.Exists(file))
        {
            Debug.Log("本地找不到文件==" + file);
            return null;
        }
        LoaderBytesVO loaderBytesVO = new LoaderBytesVO(file, pathName, typeof(System.Object), callback, target);
        if (isBundle)
        {
            if (AllLoaderMap.ContainsKey(pathName))
            {
                loaderBytesVO = AllLoaderMap.Get(pathName);
            }
            else
            {
                AssetBundle ab = AssetBundle.LoadFromFile(file);
                if (null == ab)
                {
                    Debug.Log("AssetBundle资源为null" + file);
                    return null;
                }
                loaderBytesVO.asset = ab;
                if (typeof(AssetBundle) == type)
                {
                    loaderBytesVO.data = ab;
                }
                else if (typeof(Scene) == type)
                {
                    loaderBytesVO.data = ab;
                }
                else if (!ab.isStreamedSceneAssetBundle)
                {
                    UnityEngine.Object[] objs = ab.LoadAllAssets();
                    if (objs == null || objs.Length == 0)
                    {
                        Debug.Log(file + "资源出错");
                    }
                    else if (type != null)
                    {
                        for (int i = 0, len = objs.Length; i < len; i++)
                        {
                            object t = objs[i];
                            if (t.GetType() == type)
                            {
                                loaderBytesVO.data = t;
                            }
                        }
                    }
                }
                else
                {
                    loaderBytesVO.data = ab;
                }
                AllLoaderMap.Put(pathName, loaderBytesVO);
            }

        }
        else
        {
            byte[] b = File.ReadAllBytes(file);
            loaderBytesVO.data = b;
            if (b == null)
            {
                Debug.Log("byte资源为null" + file);
                return null;
            }
        }


        if (callback != null)
        {
            callback(loaderBytesVO);
        }
        return loaderBytesVO;
    }

    public static void RemoveLoad(string pathName)
    {
        if (AllLoaderMap.ContainsKey(pathName))
        {
            LoaderBytesVO tloader = AllLoaderMap.Get(pathName);
            AllLoaderMap.Remove(pathName);
            tloader.Dispose();
        }
    }

    //加载资源
    public static void LoadRes(string resUrl, Action<string> callback, Type type = null)//FGUI的lbg资源加载
    {
        if (AllResMap.ContainsKey(resUrl))
        {
            if (callback != null)
            {
                callback(resUrl);
            }
            return;
        }
        LoaderRes loaderRes = new LoaderRes(callback);
        LoadAssetBundle(resUrl, loaderRes.LoadCom, type);
    }

    public static LoaderBytesVO GetRes(string resUrl)
    {
        return AllResMap.Get(resUrl);
    }

    public static void RemoveResLoad(string pathName)
    {
        if (AllResMap.ContainsKey(pathName))
        {
            LoaderBytesVO tloader = AllResMap.Get(pathName);
            AllResMap.Remove(pathName);
            tloader.Dispose();
        }
        RemoveLoad(pathName);
    }


    //从远程加载
    public static LoaderBytesVO Load(string pathName, Type type, Action<LoaderBytesVO> callback = null, object target = null)
    {
        string url = AppConst.WebUrl + pathName;
        return LoaderBytesVO.Load(url, pathName, type, callback, target);
    }

    public static LoaderBytesVO LoadWeb(string pathName, string v, Type type, Action<LoaderBytesVO> callback = null, object target = null,Action<LoaderBytesVO> errorFun = null)
    {
        string url = "";
        if (v == "")
        {
            url = AppConst.WebUrl + pathName;
        }
        else
        {
            url = AppConst.WebUrl + pathName + "?v=" + v;
        }
        if (AppConst.isHH)
        {
            url = GetWWWStreamingAssetsPath() + pathName;
            return LoaderBytesVO.Load(url, pathName, type, callback, target, errorFun);
        }
        if (AppConst.DynamicUpdate && AppConst.isLoadFile)
        {
            if (CheckMd5File(pathName, v))
            {
                return LoadDataPath(pathName, pathName, type, callback);
            }
        }

        return LoaderBytesVO.Load(url, pathName, type, callback, target, errorFun);
    }

    public static bool CheckMd5File(string pathName, string v)
    {
        string localfile = (Util.DataPath + pathName).Trim();
        if (!IsUnderFolder(localfile, Util.DataPath))
        {
            return false;
        }
        string path = Path.GetDirectoryName(localfile);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        bool canUpdate = !File.Exists(localfile);
        if (!canUpdate)
        {
            string remoteMd5 = v.Trim();
            string localmd5 = Util.md5file(localfile);
            canUpdate = !remoteMd5.Equals(localmd5);
            if (canUpdate)
            {
                File.Delete(localfile);
            }
        }
        if (canUpdate)
        {
            Debug.Log("要下载的==" + localfile);
            return false;
        }
        return true;
    }

    //加载AssetBundle资源
    public static LoaderBytesVO LoadAssetBundle(string pathName, Action<LoaderBytesVO> callback = null, Type resType = null, object target = null)
    {
        if (!AppConst.UpdateMode)
        {
            LoaderBytesVO loaderBytes = new LoaderBytesVO(AppConst.WebUrl + pathName, pathName, typeof(System.Object), callback, target);
            if (resType != null)
            {
                loaderBytes.data = Resources.Load(pathName, resType);
            }
            else
            {
                loaderBytes.data = Resources.Load(pathName);
            }
            if (callback != null)
            {
                callback(loaderBytes);
            }
            return loaderBytes;
        }
        FileVdataInfo fv = GetFileBundleInfo(pathName);
        if (fv == null)
        {
            Debug.LogError("找不到AssetBundle: " + pathName);
            return null;
        }
        if (resType == null)
        {
            resType = typeof(AssetBundle);
        }
        if (AppConst.isHH)
        {
            return LoadDataPath(fv.bundleName, pathName, resType, callback, target);
        }
        string v = fv.vData;
        string url = AppConst.WebUrl + fv.bundleName + "?v=" + v;
        if (AppConst.isWeb || (AppConst.DynamicUpdate && !AppConst.isLoadFile))
        {
            return LoaderBytesVO.Load(url, pathName, resType, callback, target);
        }
        else if (AppConst.DynamicUpdate && !CheckMd5File(fv.bundleName, v))
        {
            return LoaderBytesVO.Load(url, pathName, resType, callback, target);
        }
        return LoadDataPath(fv.bundleName, pathName, resType, callback, target);
    }

    private static string loadSceneName = "";
    private static Action<string> loadSceneCallback = null;
    public static void LoadScene(string sceneName, string mapName = null, Action<string> callback = null)
    {
        loadSceneName = sceneName;
        loadSceneCallback = callback;
        LoadAssetBundle("Scenes/" + sceneName, LoadSceneCom, typeof(Scene));
    }

    private static void LoadSceneCom(LoaderBytesVO obj)
    {
        if (loadSceneCallback != null)
        {
            loadSceneCallback(loadSceneName);
        }
    }

    public static string GetByteToUtfString(byte[] bytes, int headSize = 0)
    {
        byte[] bytes2 = bytes;
        if (headSize > 0)
        {
            bytes2 = new byte[bytes.Length - headSize];
            Array.Copy(bytes, headSize, bytes2, 0, bytes2.Length);
        }
        return Encoding.UTF8.GetString(bytes2);
    }

}
