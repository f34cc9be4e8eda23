// Stand-in for NGUI's UIRoot: the top of a UI; scales itself so that activeHeight pixels fill the screen height, and broadcasts to all roots.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		PixelPerfect,
		FixedSize,
		FixedSizeOnMobiles,
	}

	static List<UIRoot> mRoots = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.FixedSize;
	/// <summary>Old form of scalingStyle: true = pixel perfect, false = fixed size.</summary>
	public bool automatic
	{
		get { return scalingStyle == Scaling.PixelPerfect; }
		set { scalingStyle = value ? Scaling.PixelPerfect : Scaling.FixedSize; }
	}
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	Transform mTrans;


	/// <summary>Height of the screen in the UI's pixels.</summary>
	public int activeHeight
	{
		get
		{
			int height = Mathf.Max(2, Screen.height);
			if (scalingStyle == Scaling.FixedSize) return manualHeight;
			if (scalingStyle == Scaling.FixedSizeOnMobiles && IsMobile()) return manualHeight;
			if (height < minimumHeight) return minimumHeight;
			if (height > maximumHeight) return maximumHeight;
			return height;
		}
	}

	/// <summary>UI pixels per screen pixel.</summary>
	public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

	public float GetPixelSizeAdjustment(int height)
	{
		height = Mathf.Max(2, height);
		if (scalingStyle == Scaling.FixedSize || (scalingStyle == Scaling.FixedSizeOnMobiles && IsMobile()))
		{
			return (float)manualHeight / height;
		}
		if (height < minimumHeight) return (float)minimumHeight / height;
		if (height > maximumHeight) return (float)maximumHeight / height;
		return 1f;
	}

	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(go);
		return (root != null) ? root.pixelSizeAdjustment : 1f;
	}

	static bool IsMobile()
	{
		RuntimePlatform p = Application.platform;
		return p == RuntimePlatform.IPhonePlayer || p == RuntimePlatform.Android;
	}

	/// <summary>Sends the message to every object under every root.</summary>
	public static void Broadcast(string funcName, object param)
	{
		for (int i = 0; i < mRoots.Count; ++i)
		{
			UIRoot root = mRoots[i];
			if (root != null) root.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
		}
	}

	void Awake()
	{
		mTrans = transform;
		mRoots.Add(this);
	}

	void OnDestroy()
	{
		mRoots.Remove(this);
	}

	void Update()
	{
		if (mTrans == null) return;
		float h = activeHeight;
		if (h > 0f)
		{
			float size = 2f / h;
			Vector3 ls = mTrans.localScale;
			if (Mathf.Abs(ls.x - size) > float.Epsilon || Mathf.Abs(ls.y - size) > float.Epsilon || Mathf.Abs(ls.z - size) > float.Epsilon)
			{
				mTrans.localScale = new Vector3(size, size, size);
			}
		}
	}
}
