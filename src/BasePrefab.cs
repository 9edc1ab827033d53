/*
 * Loads a prefab and its queued dependency prefabs from asset bundles, instantiates it under its
 * own container object and shows it. The first Show starts a chain: OnInit opens the optional
 * loading window, LoadePrefabRes walks prefabList one entry at a time through PrefabMgr or
 * AssetMgr callbacks, LoadeRes loads pathUrl, and CreatePane builds ui and runs InitUI and _shown.
 * Later Show calls go straight to _shown. Dispose releases the PrefabMgr registrations, destroys
 * ui and removes tracked timers. If a load callback is still pending, that callback does the
 * cleanup instead.
 */
using BaseFramework;
using FairyGUI;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


//prefaber基础类
public abstract class BasePrefab:PrefabObject
{
	//添加的prefab列表
	public bool isShowLoading = false;
	public string showLoadingInfo = "正在努力加载资源。。";
	/// <summary>
	/// Only used when isShowLoading is also true. Every call into it is skipped while it is null.
	/// </summary>
	public LuaLoadingWin loadingWin;
	/// <summary>
	/// Dependency prefab paths relative to AppConst.PrefabsPath. AddPrefab keeps them free of
	/// duplicates, and they load in insertion order before pathUrl.
	/// </summary>
	List<string> prefabList = new List<string>();
	/// <summary>
	/// Callbacks registered through AddUpdate or AddTimer, kept so Dispose can remove them. The
	/// value is always true; only the key matters.
	/// </summary>
	HashMap<TimerCallback,bool> timerMap = new HashMap<TimerCallback,bool>();
	/// <summary>
	/// Wrappers for named children of ui. GetGameObject fills it and Dispose empties it.
	/// </summary>
	HashMap<string,PrefabObject> prefabObjectMap = new HashMap<string, PrefabObject>();
	//添加prefab路径
	public string pathUrl;
	/// <summary>
	/// When set, this names the container object instead of the last segment of pathUrl.
	/// </summary>
	public string objName;
	//定位layer层
	public string layer;

	//对象
	public PrefabObject ui;

	/// <summary>
	/// Next entry of prefabList to load. Dispose resets it only when pathUrl is set; a load callback
	/// that finds the object disposed resets it too.
	/// </summary>
	private int prefabListIndex;
	/// <summary>
	/// One-shot callback from ShowData, run the next time the view is shown.
	/// </summary>
	private Action showComFun;

	//添加prefab
	public void AddPrefab(string prefabName)
	{
		//检测是否添加过该prefab
		for(int i=0;i<prefabList.Count;i++)
		{
			// Strings compare by value, so a name added twice is kept once.
			if(prefabList[i] == prefabName)
			{
				return;
			}
		}
		prefabList.Add(prefabName);
	}

	public void ClsPrefabList()
	{
		// Dispose and the load callbacks release dependencies by walking this list, so it should
		// hold the same entries from loading until Dispose.
		prefabList.Clear();
	}

	//设置prefab路径
	public void SetPath(string path,string objName = null)
	{
		pathUrl = path;
		this.objName = objName;
		// InitPrefab(null) replaces the container with a fresh empty GameObject and destroys any
		// previous one. Loading does not start until Show.
		InitPrefab(null);
		if(objName!=null)
		{
			this.gameObject.name = objName;
		}
		else if(pathUrl!=null)
		{
			// For example, "ui/bag/BagView" names the container "BagView".
			string[] paths = pathUrl.Split(new char[]{'/'});
			this.gameObject.name = paths[paths.Length-1];
		}
	}

	//设置prefab实体

	public void SetPrefab(GameObject gameObject)
	{
		// Unlike SetPath, this skips asset loading. The given object becomes ui directly and is
		// not parented under the new container. isInit is set, so a later Show goes straight to
		// _shown.
		InitPrefab(null);
		objName = gameObject.name;
		this.gameObject.name = gameObject.name;
		ui = new PrefabObject();
		ui.SetPrefab(gameObject);
		isInit = true;

		InitUI();
	}


    protected virtual void InitUI()
    {
        
    }

    //显示方法
    //显示层
    public void ShowData(object obj,Action comFun = null)
	{
		// The callback is stored before Show because loading may finish later, inside an asset
		// callback, where _shown picks it up.
		showComFun = comFun;
		this.data = obj;
		Show();
	}

	public void Show()
	{
        
        // Until CreatePane or SetPrefab sets isInit, Show runs OnInit. After that it only re-shows
        // the existing ui.
        if (!isInit)
		{
			OnInit();
		}
		else
		{
			_shown();
		}

	}

	public bool isInit;
	public bool isDispose;

	private void OnInit()
	{
		isDispose = false;
		// Without a path nothing loads and isInit stays false, so every Show returns here.
		if(pathUrl == null)
		{
			return;
		}

		if(isShowLoading)
		{
			if(loadingWin!=null)
			{
				// The total is the dependency count plus one for the main prefab.
				loadingWin.ShowUI(showLoadingInfo,prefabList.Count+1);
			}
		}
		//进入预加载prefab队列加载完成后开始加载本身prefab
		LoadePrefabRes();

	}

	//显示提供外界调用
	private void _shown()
	{
		if (layer !=null)
		{
			// This runs on every show, not only the first.
			PrefabMgr.ShowView(this, layer);
		}
		visible = true;
		OnShown();
		//ShowData的回调只调一次
		if (showComFun != null)
		{
			// The field is cleared before the call, so a callback that calls ShowData again keeps
			// its new callback.
			Action comFun = showComFun;
			showComFun = null;
			comFun();
		}
	}

	//预加载prefab队列
	//加载节点

	public void LoadePrefabRes()
	{
		if(prefabList.Count>prefabListIndex)
		{
			string cachePath = AppConst.PrefabsPath + prefabList[prefabListIndex];
			// The index is advanced before the asynchronous load, so the callback's return into
			// this method picks the next entry. The loading window gets the 1-based position, for
			// example 1 for the first dependency.
			prefabListIndex +=1;
			if(!PrefabMgr.ResMap.ContainsKey(cachePath))
			{
				LoaderBytesVO item = AssetMgr.LoadAssetBundle(cachePath, LoadPrefabListCom, typeof(GameObject), null);
				if(isShowLoading)
				{
					if(loadingWin!=null)
					{
						 loadingWin.UpdataDes(item,prefabListIndex);
					}
				}
			}
			else
			{
				// Already in ResMap: it is registered again with no loader data, and the chain
				// continues synchronously.
				PrefabMgr.AddRes(cachePath, null);
				//加载下一个
				LoadePrefabRes();
			}
		}
		else
		{
			LoadeRes();
		}
	}

	//添加节点回调
	private void LoadPrefabListCom(LoaderBytesVO obj)
	{
		// A missing asset is only logged. It is still registered and the chain continues.
		if (obj.data == null)
        {
			DebugKit.LogError("找不到Prefab资源"+obj.resName);
        }

        PrefabMgr.AddRes(obj.resName,obj);

        // If disposed while loading, the resources added so far are removed again and the chain stops,
        // so CreatePane never runs.
        if (isDispose)
		{
			if(isShowLoading)
			{
				if (loadingWin != null)
				{
					loadingWin.Hide();
				}
			}
			// prefabListIndex already points past this callback's entry, so the loop stops before
			// it and obj.resName covers it. Example: with three dependencies and the callback for
			// the second, the index is 2; the loop removes the first and the next line removes the
			// second.
			for (int i = 0; i < prefabListIndex - 1; i++)
			{
				PrefabMgr.RemoveRes(AppConst.PrefabsPath + prefabList[i]);
			}
			PrefabMgr.RemoveRes(obj.resName);
			prefabListIndex = 0;
			return;
		}
		//不是自己执行回一个节点
		LoadePrefabRes();
	}

	//加载节点

	private void LoadeRes()
	{
		// Same cache check as for the dependencies, applied to the main prefab.
		string cachePath = AppConst.PrefabsPath + pathUrl;
		if (PrefabMgr.ResMap.ContainsKey(cachePath))
		{
			PrefabMgr.AddRes(cachePath, null);
			if(isShowLoading)
			{
				if(loadingWin!=null)
				{
					loadingWin.Hide();
				}
			}
			CreatePane();
		}
		else
		{
			LoaderBytesVO item = AssetMgr.LoadAssetBundle(cachePath, LoadPackCom, typeof(GameObject), null);
			if (isShowLoading)
			{
				if (loadingWin != null)
				{
					loadingWin.UpdataDes(item, prefabListIndex);
				}
			}
		}
	}

	//添加节点回调
	private void LoadPackCom(LoaderBytesVO obj)
	{
		if (isShowLoading)
		{
			if (loadingWin != null)
			{
				loadingWin.Hide();
			}
		}

        if (obj.data == null)
        {
			DebugKit.LogError("找不到Prefab资源"+obj.resName);
        }

        PrefabMgr.AddRes(obj.resName,obj);

        if (isDispose)
		{
			// Every dependency has loaded by now, so the whole list is released, and then the main
			// prefab.
			for (int i = 0; i < prefabList.Count; i++)
			{
				PrefabMgr.RemoveRes(AppConst.PrefabsPath + prefabList[i]);
			}
			PrefabMgr.RemoveRes(obj.resName);
			prefabListIndex = 0;
			return;
		}
		//不是自己执行回调
		CreatePane();
	}

	//创建窗口实体
	private void CreatePane()
	{
		if (isShowLoading)
		{
			if (loadingWin != null)
			{
				loadingWin.Dispose();
			}
		}
		// The instance from PrefabMgr.CreatePrefab becomes ui and is parented under this
		// container. InitUI runs before _shown, so subclasses can bind children before OnShown.
		ui = new PrefabObject();
		ui.SetPrefab(PrefabMgr.CreatePrefab(pathUrl));
		PrefabMgr.AddChild(ui, this);
		isInit = true;
		InitUI();
		_shown();
	}

	//销毁回调

	public virtual void Dispose()
	{
		// The child cache is cleared even on the early return below.
		prefabObjectMap.Clear();
		// Before loading has finished, only the flag is set. The pending load callback sees it and
		// removes the resources added so far.
		if (!isInit)
		{
			isDispose = true;
			return;
		}
		isDispose = true;
		isInit = false;

		//窗口实体销毁
		if (ui != null)
		{
			ui.Destroy();
            ui = null;
		}
		//窗口定时器清理
		if (timerMap.Count > 0)
		{
			// GetKeyList copies the keys because RemoveTimer removes entries from timerMap, which
			// must not change while it is being enumerated.
			ArrayList callBackList = timerMap.GetKeyList();
			foreach (TimerCallback callback in callBackList)
			{
				RemoveTimer(callback);
			}
		}



        //清理偏置节点
        for (int i = 0; i < prefabList.Count; i++)
        {
            string cachePath = AppConst.PrefabsPath + prefabList[i];
            PrefabMgr.RemoveRes(cachePath);
        }

        
        if (pathUrl != null)
        {
            string cachePath = AppConst.PrefabsPath + pathUrl;
            PrefabMgr.RemoveRes(cachePath);
            prefabListIndex = 0;
        }
    }

	protected BasePrefab()
	{
	}

	public virtual void Hide()
	{
		// This only deactivates the container. ui and resources stay, and the next Show goes
		// straight to _shown.
		visible = false;
	}

	protected virtual void OnShown()
	{

	}

	public void AddUpdate(TimerCallback callback)
	{
		// Recorded in timerMap so Dispose can remove it. Registering the same callback twice keeps
		// one entry.
		timerMap.Put(callback, true);
		Timers.inst.AddUpdate(callback);
	}

	public void AddTimer(float interval, int repeat, TimerCallback callback)
	{

		timerMap.Put(callback, true);
		Timers.inst.Add(interval, repeat, callback);
	}

	public void SetTimerOut(float interval,TimerCallback callback)
	{
		// Not recorded in timerMap, so Dispose does not remove it.
		Timers.inst.Add(interval, 1, callback);
	}

	public void RemoveTimer(TimerCallback callback)
	{
		if (timerMap.ContainsKey(callback))
		{
			timerMap.Remove(callback);
		}
		// This runs even for callbacks missing from timerMap, so it also cancels ones set with
		// SetTimerOut.
		Timers.inst.Remove(callback);
	}

	private PrefabObject GetGameObject(string name)
	{
		// Returns null before ui exists. A null name returns ui itself.
		if(ui==null)
		{
			return null;
		}

		if(name == null)
		{
			return ui;
		}


		PrefabObject p = null;

		if(prefabObjectMap.ContainsKey(name))
		{
			p = prefabObjectMap.Get(name);
			// Unity's == reports destroyed objects as null, so a cached wrapper whose object was
			// destroyed is dropped and the child is looked up again.
			if(p.gameObject!=null)
			{
				return p;
			}
			p = null;
		}

		// transform.Find accepts a slash-separated path such as "top/btnClose", which is also the
		// cache key. A missing child returns null and caches nothing.
		GameObject g = ui.GetChild(name);

		if(g!=null)
		{
			p = new PrefabObject(g);
			prefabObjectMap.Put(name,p);
		}

		return p;
	}

	public void AddChild(PrefabObject prefab)
	{
		// Children go under ui once it exists, otherwise under the container itself.
		if(ui!=null)
		{
			ui.AddChild(prefab);
		}
		else
		{
			base.AddChild(prefab);
		}
	}


	public void AddChild(GameObject prefab)
	{
		if(ui!=null)
		{
			ui.AddChild(prefab);
		}
		else
		{
			base.AddChild(prefab);
		}
	}

	public PrefabObject GetChild(string name)
	{
		return GetGameObject(name);
	}


	public PrefabObject DestroyChild(string name)
	{
		PrefabObject p =  GetGameObject(name);
		if(p!=null)
		{
			p.Destroy();
			// GameObject.Destroy only takes effect at the end of the frame. Without removing the
			// entry, GetChild could return the doomed wrapper within the same frame.
			prefabObjectMap.Remove(name);
		}
		return p;
	}
}
