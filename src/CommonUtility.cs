/*
 * Static helpers shared across the game. They keep a set of requester IDs that holds the device
 * awake while any ID is present, and provide overflow-guarded numeric conversions, parsing of
 * delimited option strings, MD5 hex digests, remaining-time text and quest reference parsing. They
 * also convert between world, UI-root and base-screen coordinates. The coordinate methods read the
 * UI root and cameras from SceneBase, and they fall back or return false when those are absent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// 共通の便利関数.
/// </summary>
public static class CommonUtility
{
	#region スリープ禁止
	// スリープを止めている要求元のID
	private static HashSet<string> _idleTimerDisabledIds = new HashSet<string>();

	/// <summary>
	/// IDごとにスリープ禁止を設定します. どれか一つでも禁止していればスリープしません.
	/// </summary>
	public static void IdleTimerDisabledWithId(string id, bool disabled)
	{
		// A null ID is stored as the empty string, so null and empty callers share one entry.
		if (null == id)
		{
			id = string.Empty;
		}
		if (disabled)
		{
			// The set is not a counter: adding an ID twice and removing it once re-enables sleep
			// for that ID.
			_idleTimerDisabledIds.Add(id);
		}
		else
		{
			_idleTimerDisabledIds.Remove(id);
		}
		applyIdleTimer();
	}

	/// <summary>
	/// すべてのスリープ禁止を解除します.
	/// </summary>
	public static void ClearAllIdleTimerDisabled()
	{
		_idleTimerDisabledIds.Clear();
		applyIdleTimer();
	}

	/// <summary> スリープ禁止中か </summary>
	public static bool IsIdleTimerDisabled
	{
		get { return 0 < _idleTimerDisabledIds.Count; }
	}

	private static void applyIdleTimer()
	{
		// The setting is recomputed from the whole set on every change, so it always matches
		// whether any ID remains.
		Screen.sleepTimeout = (0 < _idleTimerDisabledIds.Count) ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
	}
	#endregion

	#region 数値
	/// <summary>
	/// floatをintへ切り捨てで変換します. 範囲外はintの最大/最小、NaNは0.
	/// </summary>
	public static int SafeFloatToInt(float value)
	{
		if (float.IsNaN(value))
		{
			return 0;
		}
		// (float)int.MaxValue rounds up to 2147483648, so the >= test catches every value whose
		// cast would overflow.
		if (value >= (float)int.MaxValue)
		{
			return int.MaxValue;
		}
		if (value <= (float)int.MinValue)
		{
			return int.MinValue;
		}
		return (int)value;
	}

	/// <summary>
	/// floatを切り上げてintにします(範囲外は丸めます).
	/// 誤差で整数をわずかに超えた値(例: 45.000004)は切り上げません.
	/// </summary>
	public static int SafeCeilFloat(float value)
	{
		if (float.IsNaN(value))
		{
			return 0;
		}
		double rounded = Math.Round((double)value);
		// A value within 0.0001 of the nearest integer returns that integer: 45.000004 gives 45,
		// while 45.2 falls through and Math.Ceiling gives 46.
		if (Math.Abs((double)value - rounded) < 0.0001)
		{
			return SafeFloatToInt((float)rounded);
		}
		return SafeFloatToInt((float)Math.Ceiling((double)value));
	}

	/// <summary>
	/// uintにulongを加えます. 結果はmaxを上限とします.
	/// </summary>
	public static uint SafeUintAddUlong(uint baseValue, ulong add, uint max)
	{
		// Capping add at uint.MaxValue keeps the ulong sum from overflowing. For example, base 10
		// with add 5 gives 15, which max 12 clamps to 12.
		ulong ret = (ulong)baseValue + Math.Min(add, (ulong)uint.MaxValue);
		return (ret > (ulong)max) ? max : (uint)ret;
	}

	/// <summary>
	/// uintからulongを引きます. 0を下回りません.
	/// </summary>
	public static uint SafeUintSubUlong(uint baseValue, ulong sub)
	{
		// Subtracting more than the base returns 0: base 5 with sub 7 gives 0.
		return (sub >= (ulong)baseValue) ? 0u : (uint)((ulong)baseValue - sub);
	}
	#endregion

	#region 文字列
	/// <summary>
	/// "key=value|key=value" 形式の文字列を辞書にします.
	/// 区切りのない項目は値が空文字になり、同じキーは後のものが残ります.
	/// </summary>
	public static Dictionary<string, string> decodeGeneralStrOptionParam(string param, char separator = '|', char keyValueSeparator = '=')
	{
		Dictionary<string, string> ret = new Dictionary<string, string>();
		if (string.IsNullOrEmpty(param))
		{
			return ret;
		}
		foreach (string item in param.Split(separator))
		{
			// Empty pieces from doubled or trailing separators are dropped, so "a=1||b" yields two
			// entries.
			if (string.IsNullOrEmpty(item))
			{
				continue;
			}
			// Only the first key-value separator splits the item, so "k=a=b" maps k to "a=b".
			int index = item.IndexOf(keyValueSeparator);
			if (index < 0)
			{
				ret[item] = string.Empty;
			}
			else
			{
				ret[item.Substring(0, index)] = item.Substring(index + 1);
			}
		}
		return ret;
	}

	/// <summary>
	/// 値を数値にした辞書を作ります. 数値でない値は0.
	/// </summary>
	public static Dictionary<string, float> dictionaryValueToFloat(Dictionary<string, string> dict)
	{
		Dictionary<string, float> ret = new Dictionary<string, float>();
		if (null == dict)
		{
			return ret;
		}
		foreach (KeyValuePair<string, string> kv in dict)
		{
			float value;
			// Invariant culture makes "1.5" parse the same way under locales that use a comma as
			// the decimal mark.
			if (!float.TryParse(kv.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
			{
				value = 0.0f;
			}
			ret[kv.Key] = value;
		}
		return ret;
	}

	/// <summary>
	/// MD5を小文字16進の文字列で返します.
	/// </summary>
	public static string MakeMD5String(byte[] data)
	{
		if (null == data)
		{
			data = new byte[0];
		}
		using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
		{
			byte[] hash = md5.ComputeHash(data);
			StringBuilder builder = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				// "x2" pads each byte to two lowercase hex digits, so the result is always 32
				// characters.
				builder.Append(b.ToString("x2"));
			}
			return builder.ToString();
		}
	}

	/// <summary>
	/// 終了日時までの残り時間を表示用の文字列にします(日、時間と分、分のうち最大の単位).
	/// 1分未満や終了後は空文字.
	/// </summary>
	public static string ConvertRemain(DateTime endDate)
	{
		// Only the largest nonzero component is shown, so 1 day 5 hours prints days only. A past
		// end date makes every component negative, so the result is empty.
		TimeSpan tSpan = endDate - ObneRix.DateTime.AdjustUtcNow;
		if (0 < tSpan.Days)
		{
			return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainWithDay"), tSpan.Days);
		}
		if (0 < tSpan.Hours)
		{
			return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainWithHourWithMinute"), tSpan.Hours, tSpan.Minutes);
		}
		if (0 < tSpan.Minutes)
		{
			return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainWithMinute"), tSpan.Minutes);
		}
		return string.Empty;
	}

	/// <summary>
	/// クエストのテキストの参照指定("-Ref")を読みます.
	/// 数字ならクリア回数の上限(refClearCountはクリア回数と上限の小さい方)、それ以外は参照先のキー(refName).
	/// </summary>
	/// <returns>参照指定があればtrue</returns>
	public static bool GetQuestLocalizedRefInfo(string refText, uint clearCount, out uint? refClearCount, out string refName)
	{
		refClearCount = null;
		refName = null;
		if (string.IsNullOrEmpty(refText))
		{
			return false;
		}
		string text = refText.Trim();
		if (0 == text.Length)
		{
			return false;
		}
		uint maxCount;
		if (uint.TryParse(text, out maxCount))
		{
			// The parsed number caps the count: text "3" with clearCount 5 gives 3, and with
			// clearCount 1 gives 1.
			refClearCount = Math.Min(clearCount, maxCount);
			return true;
		}
		refName = text;
		return true;
	}
	#endregion

	#region XML
	/// <summary>
	/// 外部参照を解決しないXmlDocumentを作ります.
	/// </summary>
	public static XmlDocument newXmlDocument()
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		return doc;
	}
	#endregion

	#region 座標変換
	/// <summary>
	/// ワールド座標を、画面左下を原点とする基準画面(ScreenSetting.ScreenSize)の座標にします.
	/// </summary>
	public static Vector3 ConvertWorldToBaseScreenPos(Vector3 worldPos)
	{
		GameObject root = (null != SceneBase._guiMng) ? SceneBase._guiMng.UiSysRoot : null;
		// Without a UI root, the world position is treated as already root-local.
		Vector3 local = (null != root) ? root.transform.InverseTransformPoint(worldPos) : worldPos;
		Vector2 size = (null != SceneBase._screen) ? SceneBase._screen.ScreenSize : new Vector2(Screen.width, Screen.height);
		// Root-local coordinates are centred, so adding half the screen size moves the origin to
		// the bottom-left: with size 640x960, local (0,0) becomes (320,480).
		return new Vector3(local.x + size.x * 0.5f, local.y + size.y * 0.5f, local.z);
	}

	/// <summary>
	/// GUI Root上の座標を、3Dカメラから見て同じ画面位置にある奥行きzのワールド座標にします.
	/// </summary>
	public static bool ConvertNGUIPosToWorld(out Vector3 worldPos, Vector3 nguiPos, float z, ScreenSetting screen, Camera camera3D)
	{
		worldPos = Vector3.zero;
		Camera uiCamera = getUICamera();
		GameObject root = (null != SceneBase._guiMng) ? SceneBase._guiMng.UiSysRoot : null;
		if (null == camera3D || null == uiCamera || null == root)
		{
			return false;
		}
		// The point goes from root-local to world, then through the UI camera to screen pixels,
		// and the 3D camera casts it back at depth z.
		Vector3 screenPos = uiCamera.WorldToScreenPoint(root.transform.TransformPoint(nguiPos));
		screenPos.z = z;
		worldPos = camera3D.ScreenToWorldPoint(screenPos);
		return true;
	}

	/// <summary>
	/// 3Dカメラで見えるワールド座標を、GUI Root上の座標(奥行きはz)にします.
	/// </summary>
	public static bool ConvertWorldPosToNGUI(out Vector3 nguiPos, Vector3 worldPos, float z, ScreenSetting screen, Camera camera3D)
	{
		nguiPos = Vector3.zero;
		Camera uiCamera = getUICamera();
		GameObject root = (null != SceneBase._guiMng) ? SceneBase._guiMng.UiSysRoot : null;
		if (null == camera3D || null == uiCamera || null == root)
		{
			return false;
		}
		Vector3 screenPos = camera3D.WorldToScreenPoint(worldPos);
		// A negative depth would give a mirrored screen position, so such points are rejected.
		if (screenPos.z < 0.0f)
		{
			// カメラの後ろ
			return false;
		}
		Vector3 uiWorld = uiCamera.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 0.0f));
		nguiPos = root.transform.InverseTransformPoint(uiWorld);
		nguiPos.z = z;
		return true;
	}

	private static Camera getUICamera()
	{
		return (null != SceneBase._guiMng) ? SceneBase._guiMng.UiMainCamera : null;
	}
	#endregion
}
