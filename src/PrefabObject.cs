/*
 * Wraps a Unity GameObject and its Transform, keeping both fields in step. Helpers replace,
 * position, rotate, scale, show, search and destroy the object, and parent children through
 * PrefabMgr; data carries arbitrary caller data. Most members use gameObject or transform without
 * a null check, so a constructor, SetPrefab, InitPrefab or CreatePrefab must set them first.
 */
using UnityEngine;
using UnityEngine.AI;
using FairyGUI;
using UnityEngine.EventSystems;
using BaseFramework;

public class PrefabObject
{
	//基础prefab自有参数
	public GameObject gameObject;
	public Transform transform;
	//设置数据类
	public object data;
	//构造函数
	public PrefabObject()
	{

	}
	public PrefabObject(Transform transform)
	{
		SetPrefab(transform.gameObject);
	}
	public PrefabObject(GameObject prefab)
	{
		SetPrefab(prefab);
	}



	//Prefab设置方法

	public void InitPrefab(GameObject prefab)
	{
		// Any previous object is destroyed first. A null argument creates an empty GameObject
		// named "PrefabObject".
		if(gameObject!=null)
		{
			Destroy();
		}

		gameObject = prefab;
		if (gameObject == null)
		{
			gameObject = new GameObject("PrefabObject");
		}
		transform = gameObject.transform;
	}

	//创建prefab对象
	public void CreatePrefab(string prefabName)
	{
		// Unlike InitPrefab, an existing object is kept and is only renamed when prefabName is
		// given.
		if (gameObject == null)
		{
			gameObject = new GameObject("PrefabObject");
		}
		if (prefabName != null)
		{
			gameObject.name = prefabName;
		}
		transform = gameObject.transform;
	}

	//设置prefab对象
	public void SetPrefab(GameObject prefab)
	{
		// The previous object is not destroyed. prefab must be non-null because its transform is
		// read.
		gameObject = prefab;
		transform = gameObject.transform;
	}

	/// <summary>
	/// gameObject操作方法
	/// </summary>
	/// <param name="parent">Parent.</param>


	//设置父物体
	public void SetParent(GameObject parent)
	{
		transform.SetParent(parent.transform);
	}

	//设置父物体
	public void SetParent(PrefabObject parent)
	{
		transform.SetParent(parent.transform);
	}

	//设置偏移
	public void SetLocalPosition(float x,float y,float z)
	{
		SetLocalPosition (new Vector3 (x,y,z));
	}

	//设置偏移X
	public void SetLocalPositionX(float x)
	{
		// Keeps the other two components of the current local position.
		SetLocalPosition (new Vector3 (x,transform.localPosition.y,transform.localPosition.z));
	}

	//设置偏移Y
	public void SetLocalPositionY(float y)
	{
		SetLocalPosition (new Vector3 (transform.localPosition.x,y,transform.localPosition.z));
	}

	//设置偏移Z
	public void SetLocalPositionZ(float z)
	{
		SetLocalPosition (new Vector3 (transform.localPosition.x,transform.localPosition.y,z));
	}

	//设置偏移v
	public void SetLocalPosition(Vector3 v)
	{
		transform.localPosition = v;
	}

	//设置角度
	public void SetLocalRotation(float x,float y,float z)
	{
		SetLocalRotation (new Vector3 (x,y,z));
	}

	//设置角度
	public void SetLocalRotationX(float x)
	{
		// Unity normalizes localEulerAngles to 0–360, so the other two axes may come back as
		// equivalent but different numbers, for example -90 as 270.
		SetLocalRotation (new Vector3 (x,transform.localEulerAngles.y,transform.localEulerAngles.z));
	}

	//设置角度
	public void SetLocalRotationY(float y)
	{
		SetLocalRotation (new Vector3 (transform.localEulerAngles.x,y,transform.localEulerAngles.z));
	}

	//设置角度
	public void SetLocalRotationZ(float z)
	{
		SetLocalRotation (new Vector3 (transform.localEulerAngles.x,transform.localEulerAngles.y,z));
	}

	//设置角度
	public void SetLocalRotation(Vector3 v)
	{
		transform.localRotation= Quaternion.Euler(v);
	}

	//设置缩放
	public void SetAllScale(float v)
	{
		Vector3 scale = transform.localScale;
		// Multiplies the current scale rather than replacing it. For example, (1, 2, 1) with v = 2
		// becomes (2, 4, 2).
		scale.Scale (new Vector3 (v, v, v));
		transform.localScale = scale;
	}

	//场景碰撞检测
	public object IsRaycast(Ray ray)
	{
		RaycastHit hit;
		// Ignores this object and casts into the whole scene. It returns the boxed RaycastHit of
		// the nearest collider, or null when nothing is hit.
		if (Physics.Raycast(ray, out hit))
		{
			return hit;
		}
		return null;
	}

	/// <summary>
	/// gameObject设置方法
	/// </summary>
	//设置显示
	public bool visible
	{
		// activeSelf reads only this object's own flag, so it can be true while a parent is
		// inactive.
		get { return gameObject != null && gameObject.activeSelf; }
		set {
			if(gameObject!=null)
				gameObject.SetActive(value);
		}
	}

	public bool isShow
	{
		get{ return visible;}
	}


	//获取子物体
	public GameObject GetChild(string name)
	{
		Transform child = gameObject.transform.Find(name);
		if (child != null)
			return child.gameObject;
		return null;
	}


	//获取子物体index序号
	public GameObject GetChildAt(int index)
	{
		GameObject view = gameObject;
		if (view != null)
			return view.transform.GetChild(index).gameObject;
		return null;
	}

	//添加子物体
	public void AddChild(PrefabObject prefab)
	{
		PrefabMgr.AddChild (prefab,this);
	}

	//添加子物体
	public void AddChild(GameObject prefab)
	{
		PrefabMgr.AddChild (prefab,gameObject);
	}

	//删除物体
	public virtual void Destroy()
	{
		// Destruction happens at the end of the frame, and the gameObject field keeps the
		// reference afterwards.
		if(gameObject!=null)
			GameObject.Destroy (gameObject);
	}

	/// <summary>
	/// 特效方法
	/// </summary>


	//获取动画组件
	public Animation GetAnimation()
	{
		// Returns null when the component is missing.
		return gameObject.GetComponent<Animation>();
	}

	//获取动画组件
	public NavMeshAgent GetNavMeshAgent()
	{
		return gameObject.GetComponent<NavMeshAgent>();
	}


}
