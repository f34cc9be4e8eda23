// Stand-in for NGUI's UIPopupList: keeps its items and selection (shown in textLabel) and notifies on change; a click opens a drop-down of item objects whose click selects.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	public delegate void OnSelectionChange(string item);

	/// <summary>The list that is notifying now.</summary>
	public static UIPopupList current;

	public UIAtlas atlas;
	public UIFont font;
	/// <summary>Label that shows the selection.</summary>
	public UILabel textLabel;
	public string backgroundSprite;
	public string highlightSprite;
	public float textScale = 1f;
	public Vector2 padding = new Vector2(4f, 4f);
	public List<string> items = new List<string>();
	/// <summary>Show the items through Localization.</summary>
	public bool isLocalized = false;
	/// <summary>Object that gets functionName (by SendMessage) with the new selection.</summary>
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";
	public OnSelectionChange onSelectionChange;

	[SerializeField] string mSelectedItem;
	GameObject mChild;

	/// <summary>The chosen item.</summary>
	public string selection
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			if (textLabel != null)
			{
				textLabel.text = (isLocalized && value != null) ? Localization.instance.Get(value) : value;
			}
			current = this;
			try
			{
				if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				{
					eventReceiver.SendMessage(functionName, mSelectedItem, SendMessageOptions.DontRequireReceiver);
				}
				if (onSelectionChange != null) onSelectionChange(mSelectedItem);
			}
			finally
			{
				current = null;
			}
		}
	}

	/// <summary>Whether the drop-down is shown.</summary>
	public bool isOpen { get { return mChild != null; } }

	void Start()
	{
		if (string.IsNullOrEmpty(mSelectedItem))
		{
			if (items.Count > 0) selection = items[0];
		}
		else if (textLabel != null)
		{
			textLabel.text = isLocalized ? Localization.instance.Get(mSelectedItem) : mSelectedItem;
		}
	}

	void OnClick()
	{
		if (!enabled || !NGUITools.GetActive(gameObject)) return;
		if (mChild == null) Open();
		else Close();
	}

	void OnSelect(bool isSelected)
	{
		if (!isSelected) Close();
	}

	/// <summary>Builds the drop-down below the list: one object per item, each with a label and a collider.</summary>
	void Open()
	{
		if (items.Count == 0) return;
		UIFont f = (font != null) ? font : (textLabel != null ? textLabel.font : null);
		float lineHeight = ((f != null) ? f.size : 1f) * textScale + padding.y * 2f;
		float width = 0f;
		BoxCollider own = GetComponent<BoxCollider>();
		if (own != null) width = own.size.x;

		mChild = new GameObject("Drop-down List");
		mChild.layer = gameObject.layer;
		Transform t = mChild.transform;
		t.parent = transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;

		if (atlas != null && !string.IsNullOrEmpty(backgroundSprite))
		{
			UISprite bg = mChild.AddComponent<UISprite>();
			bg.atlas = atlas;
			bg.spriteName = backgroundSprite;
			bg.pivot = UIWidget.Pivot.TopLeft;
		}

		for (int i = 0; i < items.Count; ++i)
		{
			string s = items[i];
			GameObject go = new GameObject(s);
			go.layer = gameObject.layer;
			Transform it = go.transform;
			it.parent = t;
			it.localPosition = new Vector3(padding.x, -lineHeight * (i + 1), -1f);
			it.localRotation = Quaternion.identity;
			it.localScale = Vector3.one;

			UILabel lbl = go.AddComponent<UILabel>();
			lbl.pivot = UIWidget.Pivot.TopLeft;
			lbl.font = f;
			lbl.text = isLocalized ? Localization.instance.Get(s) : s;
			lbl.color = (s == mSelectedItem) ? Color.white : new Color(0.8f, 0.8f, 0.8f, 1f);

			BoxCollider bc = go.AddComponent<BoxCollider>();
			bc.isTrigger = true;
			bc.center = new Vector3(width * 0.5f, lineHeight * 0.5f, 0f);
			bc.size = new Vector3(width, lineHeight, 0f);

			Item item = go.AddComponent<Item>();
			item.list = this;
			item.value = s;
		}
	}

	/// <summary>Removes the drop-down.</summary>
	public void Close()
	{
		if (mChild == null) return;
		Destroy(mChild);
		mChild = null;
	}

	/// <summary>One entry of the open drop-down; a click on it selects it.</summary>
	public class Item : MonoBehaviour
	{
		public UIPopupList list;
		public string value;

		void OnClick()
		{
			if (list == null) return;
			list.selection = value;
			list.Close();
		}
	}
}
