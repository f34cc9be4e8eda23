// Stand-in for NGUI's NGUITools: the helpers the game and this replacement call (activation, parent search, colour-tag handling).
using System.Text;
using UnityEngine;

public static class NGUITools
{
	/// <summary>Activates or deactivates the object. Activating an object none of whose children is active activates the children too.</summary>
	public static void SetActive(GameObject go, bool state)
	{
		if (go == null) return;
		if (state) Activate(go.transform);
		else go.SetActive(false);
	}

	static void Activate(Transform t)
	{
		t.gameObject.SetActive(true);
		for (int i = 0, imax = t.childCount; i < imax; ++i)
		{
			if (t.GetChild(i).gameObject.activeSelf) return;
		}
		for (int i = 0, imax = t.childCount; i < imax; ++i)
		{
			Activate(t.GetChild(i));
		}
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	/// <summary>The first component of type T on the object or above it.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		Transform t = go.transform;
		while (t != null)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
			t = t.parent;
		}
		return null;
	}

	/// <summary>Length of the colour tag ("[RRGGBB]" or "[-]") starting at index, or 0 when there is none.</summary>
	public static int ParseSymbolLength(string text, int index)
	{
		int length = text.Length;
		if (index + 2 < length && text[index] == '[')
		{
			if (text[index + 1] == '-' && text[index + 2] == ']') return 3;
			if (index + 7 < length && text[index + 7] == ']')
			{
				for (int i = 1; i < 7; ++i)
				{
					if (!System.Uri.IsHexDigit(text[index + i])) return 0;
				}
				return 8;
			}
		}
		return 0;
	}

	/// <summary>The text without its colour tags.</summary>
	public static string StripSymbols(string text)
	{
		if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0) return text;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; ++i)
		{
			if (text[i] == '[')
			{
				int len = ParseSymbolLength(text, i);
				if (len > 0) { i += len - 1; continue; }
			}
			sb.Append(text[i]);
		}
		return sb.ToString();
	}
}
