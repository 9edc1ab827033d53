/*
 * Static helpers that null-check a Unity GameObject or a FairyGUI GComponent, then find, destroy,
 * show or hide its children, set local positions, play animations or set a material color. No
 * state is shared between calls.
 */
using UnityEngine;
using FairyGUI;
using BaseFramework;


public class GameObjectUtils
{
    //Unity prefab组件设置方法

    //获取子级
	public static  GameObject GetChildObject(GameObject com,string childName)
    {
        if (com == null)
        {
            return null;
        }

        // Find matches a direct child by name or a slash-separated path such as "a/b". No match
        // returns null.
        Transform transform = com.transform.Find(childName);
        if (transform == null)
        {
            return null;
        }
        return transform.gameObject;
    }




    //清理子级
    public static void DisposePrefabChildren(GameObject com)
    {
        if (com == null)
        {
            return;
        }
        // GameObject.Destroy is deferred to the end of the frame, so the children still exist
        // right after this returns.
        for (int i = com.transform.childCount-1; i >= 0; i--)
        {
            GameObject go = com.transform.GetChild(i).gameObject;
			GameObject.Destroy(go);
        }
    }



    //设置子级显示与否

    public static void SetPrefabChildrenVisible(GameObject com, bool isS)
    {
        if (com == null)
        {
            return;
        }
        for (int i = com.transform.childCount - 1; i >= 0; i--)
        {
            GameObject go = com.transform.GetChild(i).gameObject;
			// SetActive is skipped when activeSelf already matches.
			if(go.activeSelf!=isS)
			{
				go.SetActive(isS);
			}
        }
    }

    //FairyGUI设置方法

    //清理子级

    public static void DisposeChildren(GComponent com)
    {
        if (com == null)
        {
            return;
        }
        // Counts down because disposing a child removes it from com, which would shift the indices
        // of later children.
        for (int i = com.numChildren - 1; i >= 0; i--)
        {
            com.GetChildAt(i).Dispose();
        }
    }
    //设置层数
    public static void SetLayerToFGui(GComponent com)
    {
        if (com == null)
        {
            return;
        }
        // Keeps x and y and sets the container's local z to 500.
        com.container.gameObject.transform.localPosition = new Vector3(com.container.gameObject.transform.localPosition.x, com.container.gameObject.transform.localPosition.y, 500);
    }

    //设置子级显示与否

    public static void SetChildrenVisible(GComponent com, bool isS)
    {
        if (com == null)
        {
            return;
        }
        for (int i = com.numChildren - 1; i >= 0; i--)
        {
            com.GetChildAt(i).visible = isS;
        }
    }

    //设置prefab位置
    public static void SetPrefabPosX(GameObject prefab,float x)
    {
        if (prefab == null)
        {
            return;
        }
        // Keeps the current y and z.
        SetPrefabPos(prefab, x, prefab.transform.localPosition.y, prefab.transform.localPosition.z);
    }
	public static void SetPrefabPos(GameObject prefab,float x,float y,float z)
	{

		if(prefab == null)
		{
			return;
		}

        prefab.transform.localPosition = new Vector3(x, y, z);

    }


    //播放Animator
    public static void PlayAnimator(GameObject item,string action)
    {

        if (item == null)
        {
            return;
        }

        Animator animator = item.GetComponent(typeof(Animator)) as Animator;

        // A missing Animator is a silent no-op, whereas PlayAnimation logs a missing Animation.
        if (animator == null)
        {
            return;
        }
        animator.Play(action);
    }
    //播放Animatioin
    public static void PlayAnimation(GameObject item,string action)
    {

        if (item == null)
        {
            return;
        }

        Animation animation = item.GetComponent(typeof(Animation)) as Animation;

        if (animation == null)
        {
            DebugKit.LogError("找不到Animation");
            return;
        }
        animation.Play(action);
    }


    //设置颜色
	public static void SetFilter(GameObject pai,string cType,float x,float y,float z)
	{
		// Only the "Color" type does anything. x, y and z are red, green and blue, and alpha is 1.
		// Reading render.material gives this renderer its own material copy. pai must be non-null
		// and have a Renderer.
		if(cType == "Color")
		{
			Renderer render = pai.GetComponent(typeof(Renderer)) as Renderer;
			render.material.SetColor("_Color",new Color(x,y,z));
		}

	}


}
