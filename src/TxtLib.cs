/*
 * A static registry of text tables keyed by the Lib enum. init builds one container per member
 * from Resources: XMLTipsContainer for tips tables, XMLErrorNumContainer for ErrorNumbers and
 * XMLPlistContainer otherwise. initWithAssetBundle and initWithPackFile then reload tables from
 * other sources. Texts registered with addOverwriteText wait in overwriteDict and are merged into
 * the live tables by mergeOverwrite after each load and by fixOverwriteText. Lookups report misses
 * by returning the key, the number, an empty string or a negative count, except getPlistWithLib,
 * which indexes the dictionary directly.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#region 文言取得クラス
/// <summary>
/// 文言取得のメソッドをまとめたクラス.
/// </summary>
public static class TxtLib
{
    /// <summary>
    /// Loaders iterate these members in order, and each member's ToString() forms its resource
    /// name, so renaming a member changes which file is loaded.
    /// </summary>
    public enum Lib
    {
        ButtonLib = 0,								// ボタンキャプション
        DialogTitleLib,								// ダイアログタイトル
        DialogMainLib,								// ダイアログ内容
        TickerTipsLib,								// ティッカーテキスト
        LoginBonusLib,								// ログインボーナス
        SkillInfoLib,								// スキル情報
        SkillParamsLib,								// スキル情報
        TipsLib,									// チュートリアル説明
        MailLib,									// メール
        AdminMailLib,								// 運営メール
        UserStatusLib,								// データ系
        QuestMenuLib,								// クエスト画面
        MonsterMenuLib,								// モンスター画面
        GachaMenuLib,								// ガチャ画面
        ShopMenuLib,								// ショップ画面
        SystemMenuLib,								// システム画面
        ResultMenuLib,								// リザルト画面
        EventLib,									// イベント画面
        ErrorNumbers,								// Error定義確認で利用しているのでついでに
        SystemMailLib,
        SystemMailTitleLib,
		UrlLib,										// URLのリンク先
		MonsterFrame,								// モンスター枠のステータス文。
		TipsAttrLib,								// チュートリアルの効果テキスト（許容取得のみ）
        AchievementMenuLib,                         // 実績画面
        WiFiMenuLib,                                // WiFi画面
        WifiTipsLib,                                // チュートリアルのWiFi専用テキスト（許容取得のみ）
        MenuTitleLib,                               // メニュータイトル

        //システム予約は末尾に追加
        SystemReserved
    }

    // literal定数の使用にお気をつけください.
    public const string SystemReserved_Empty = "empty";

    /// <summary>
    /// After init this holds one container per Lib; the asset bundle and pack file loaders replace
    /// entries only where a file was found.
    /// </summary>
    public static Dictionary<Lib, XMLPlistContainer> dict = new Dictionary<Lib, XMLPlistContainer>();

    // 上書き用テキスト
    public static Dictionary<Lib, Dictionary<string, string>> overwriteDict = new Dictionary<Lib, Dictionary<string, string>>();

	/// <summary>
	/// Key-Value.OverwriteChildText用
	/// </summary>
	public class OverwriteChildParam
    {
		/// <summary>
		/// _childName is looked up under the parent Transform, and _lib with _key selects the text
		/// to apply.
		/// </summary>
		public string _childName;
		public Lib _lib;
		public string _key;
		public OverwriteChildParam( string childName, Lib lib, string key ) { _childName = childName; _lib = lib; _key = key; }
	}


    // 文言テーブル読み込み
    public static void init()
    {
        // システム言語取得

        string systemLanguageString = Application.systemLanguage.ToString();

        // Clearing first means each init discards containers from any earlier load, and the Add at
        // 620 cannot meet a duplicate key.
        dict.Clear();
        foreach (Lib l in Enum.GetValues(typeof(Lib)))
        {
            string enumString = l.ToString();
            XMLPlistContainer container;

            switch (l)
            {
                // Tips/String辞書を利用する系
                case Lib.TipsLib:   // チュートリアルテキスト
				case Lib.TipsAttrLib:   // チュートリアルテキスト（許容取得のみ）
                case Lib.WifiTipsLib:   // チュートリアルテキスト（許容取得のみ）
					// TipsAttrLib, for example, loads "BundleFiles/TipsAttrLib_default", with the
					// system language name passed as the second argument.
					container = new XMLTipsContainer();
					((XMLTipsContainer)container).initWithPath("BundleFiles/" + enumString + "_default", systemLanguageString);
					break;
                case Lib.ErrorNumbers:  // エラー読み込み
					// ErrorNumbers has no "_default" suffix and loads "BundleFiles/ErrorNumbers".
					container = new XMLErrorNumContainer();
					((XMLErrorNumContainer)container).initWithPath( "BundleFiles/" + enumString, systemLanguageString );
                    break;

                // システム予約
                case Lib.SystemReserved:
                    // SystemReserved has no file; it gets an empty dictionary holding only the
                    // "empty" key mapped to string.Empty, so SystemReserved_Empty resolves to an
                    // empty text.
                    container = new XMLPlistContainer();
                    container.init();
                    container.lib.Add(SystemReserved_Empty, string.Empty);
                    break;

                // 通常のStringDictionary
                default:
                    container = new XMLPlistContainer();
					// ButtonLib, for example, loads "BundleFiles/ButtonLib_default".
					container.initWithPath( "BundleFiles/" + enumString + "_default", systemLanguageString );
					break;
            }
            dict.Add(l, container);
        }

        // 上書き用
        mergeOverwrite();
    }

    // 文言数取得
    public static int GetCountWith(Lib lib)
    {
        // Returns -1 when the table is not registered, -2 when it is registered but unusable, and
        // otherwise the entry count.
        if (!dict.ContainsKey(lib))
        {
            Debug.LogError("TxtLib Dict Error:" + lib.ToString());
            return -1;
        }

        switch (lib)
        {
            // Tips系は配列の数
            case Lib.TipsLib:
            case Lib.TipsAttrLib:
            case Lib.WifiTipsLib:
                // Tips tables count array entries; the as cast yields null if the registered
                // container is of another type.
                XMLTipsContainer tips = dict[lib] as XMLTipsContainer;
                if (tips == null)
                {
                    Debug.LogWarning("TxtLib Dict Error:" + lib.ToString());
                    return -2;
                }
                return tips.Count;
        }

        XMLPlistContainer plist = dict[lib];
        if (plist == null || plist.lib == null)
        {
            Debug.LogWarning("TxtLib Dict Error:" + lib.ToString());
            return -2;
        }
        // Counts key/string pairs only; metadata entries go to libInfo and are not counted.
        return plist.lib.Count;
    }

    // アセットバンドルからXMLを取得して文言取得クラスにセットする
    public static IEnumerator initWithAssetBundle(TextResource assetBundle)
    {
        XMLPlistContainer xmlplist = null;
        TextAsset asset = null;
        string assetName = null;

        // Both checks return before any table is changed.
        if (!assetBundle.isComplete)
        {
            Debug.LogError("TxtLib:AssetBundle incomplete load [ {0} ]", assetBundle.name);
            yield break;
        }
        if (assetBundle.Error != 0)
        {
            Debug.LogError("TxtLib:AssetBundle load error [ {0}, {1} ]", assetBundle.name, assetBundle.Error);
            yield break;
        }

        foreach (Lib l in Enum.GetValues(typeof(Lib)))
        {

            // Yields once per member, which spreads the parsing over successive frames.
            yield return 0;

            // TryGetValue sets xmlplist to null when the member is missing, so the previous
            // iteration's container is never reused. For a plain table, reusing the container
            // means initWithText parses into its existing dictionary: matching keys are
            // overwritten and other keys stay.
            dict.TryGetValue(l, out xmlplist);

            switch (l)
            {
                // TipsAttrLib is not listed here, so it takes the default branch with the same
                // "_default" name, and its existing container is reused as it is.
                case Lib.WifiTipsLib:   // チュートリアルテキスト
                case Lib.TipsLib:   // チュートリアルテキスト
                    assetName = l.ToString() + "_default";
                    if (xmlplist == null)
                    {
                        xmlplist = new XMLTipsContainer();
                    }
                    break;
                case Lib.ErrorNumbers:  // エラー読み込み
                    assetName = l.ToString();
                    if (xmlplist == null)
                    {
                        xmlplist = new XMLErrorNumContainer();
                    }
                    break;

                // Systemはここでは何もしない
                case Lib.SystemReserved:
                    // Skips loading, keeping the "empty" entry that init created.
                    continue;

                // 通常のStringDictionary
                default:
                    assetName = l.ToString() + "_default";
                    if (xmlplist == null)
                    {
                        xmlplist = new XMLPlistContainer();
                    }
                    break;
            }
            // A missing asset leaves the table as it was.
            asset = assetBundle.loadText(assetName);
            if (asset == null)
            {
                // File Not Found
            }
            else
            {
                xmlplist.initWithTextAsset(asset);
                dict[l] = xmlplist;
                asset = null;
            }
        }

        // 上書き
        mergeOverwrite();
    }

	/// <summary>
	/// Performs the same table selection as initWithAssetBundle, but synchronously and with the
	/// text fetched from PackFileManager by asset name; a null result keeps the current table.
	/// </summary>
	public static void initWithPackFile()
	{
		PackFileManager mgr = Singleton<PackFileManager>.GetInstance();

		XMLPlistContainer xmlplist = null;
		string assetName = null;

		foreach( Lib l in Enum.GetValues( typeof( Lib ) ) )
		{
			dict.TryGetValue( l, out xmlplist );

			switch( l )
			{
                case Lib.WifiTipsLib:   // チュートリアルテキスト
                case Lib.TipsLib:   // チュートリアルテキスト
					assetName = l.ToString() + "_default";
					if( xmlplist == null ) {
						xmlplist = new XMLTipsContainer();
					}
					break;
				case Lib.ErrorNumbers:  // エラー読み込み
					assetName = l.ToString();
					if( xmlplist == null ) {
						xmlplist = new XMLErrorNumContainer();
					}
					break;

				// Systemはここでは何もしない
				case Lib.SystemReserved:
					continue;

				// 通常のStringDictionary
				default:
					assetName = l.ToString() + "_default";
					if( xmlplist == null ) {
						xmlplist = new XMLPlistContainer();
					}
					break;
			}

			string str = mgr.getXMLFromFileId( assetName );

			if( str == null )
			{
				continue;
			}
			else
			{
				xmlplist.initWithText( str );
				dict[l] = xmlplist;
			}
		}

		// 上書き
		mergeOverwrite();
	}

    // 該当キーを持っているか確認
    public static bool ContainsKey(Lib lib, string key)
    {
        // A null or empty key, a missing table or a table without a dictionary all give false.
        if (string.IsNullOrEmpty(key))
        {
            return false;
        }
        if (!dict.ContainsKey(lib))
        {
            return false;
        }
        XMLPlistContainer plist = dict[lib];
        if (plist == null || plist.lib == null)
        {
            return false;
        }
        return plist.lib.ContainsKey(key);
    }

    // キーの有無で文言を取得（主キーを持っていなかったらフォールバック）
    public static string getStringWithEnumWithKeyPriority(Lib lib, string primaryKey, string secondaryKey)
    {
        // If primary "ok_event" is missing and secondary "ok" exists, the text of "ok" is
        // returned; if both are missing, the secondary key itself comes back.
        if (ContainsKey(lib, primaryKey))
        {
            return getStringWithEnumWithKey(lib, primaryKey);
        }
        else
        {
            return getStringWithEnumWithKey(lib, secondaryKey);
        }
    }
    /// <summary>
    /// The first key found wins; null or empty keys fail ContainsKey, and notFoundResult is
    /// returned only when no key matches.
    /// </summary>
    public static string getStringWithEnumWithKeyPriority(Lib lib, string[] keys, string notFoundResult)
    {
        foreach (string key in keys)
        {
            if (ContainsKey(lib, key))
            {
                return getStringWithEnumWithKey(lib, key);
            }
        }
        return notFoundResult;
    }

    // 文言取得
    public static string getStringWithEnumWithKey(Lib lib, string key = "")
    {
        // A missing table gives an empty string, but a missing key gives the key itself at 849.
        if (dict.ContainsKey(lib) == false)
        {
            return string.Empty;
        }

        XMLPlistContainer plist = dict[lib];
        if (plist == null || plist.lib == null)
        {
            return string.Empty;
        }

        if (plist.lib.ContainsKey(key) == false)
        {
            return key;
        }

        // Reads the dictionary directly, so XMLErrorNumContainer's debug-build indexer does not
        // apply here; a stored null becomes an empty string.
        return plist.lib[key] != null ? plist.lib[key] : string.Empty;
    }

    // Tips文言取得
    public static string getTipsStringWithEnumWithKey(Lib lib, int num)
    {
        XMLTipsContainer plist;
        if (dict.ContainsKey(lib) == false)
        {
            return string.Empty;
        }

        plist = dict[lib] as XMLTipsContainer;
        if (plist == null)
        {
            return string.Empty;
        }

        // An out-of-range index returns the number as text; with Count 5, num 5 gives "5".
        if (0 > num || plist.Count <= num)
        {
            return num.ToString();
        }

        return plist[num] != null ? plist[num] : string.Empty;
    }

    // 現在のLangのXMLPlistContainerを返す
    public static XMLPlistContainer getPlistWithLib(Lib lib)
    {
        // Unlike the other lookups, an unregistered lib throws KeyNotFoundException from the
        // dictionary indexer.
        return dict[lib];
    }

    // 上書き用の文言を一旦クリアする
    public static void initOverwriteText()
    {
        // Clears only the pending overwrites; texts already merged into dict stay.
        overwriteDict.Clear();
    }

    // 上書き用の文言を merge する.
    private static void mergeOverwrite()
    {
        // A table not yet registered is created as a plain container with its own init, so
        // overwrites can add tables of their own.
        foreach (var overwrite in overwriteDict)
        {
            XMLPlistContainer container;
            if (dict.ContainsKey(overwrite.Key))
            {
                container = dict[overwrite.Key];
            }
            else
            {
                XMLPlistContainer plist = new XMLPlistContainer();
                dict[overwrite.Key] = plist;
                container = plist;
                container.init();
            }
            foreach (var pair in overwrite.Value)
            {
                // The indexer assignment replaces existing text or adds a new key; overwriteDict
                // is kept, so each later load applies it again.
                container.lib[pair.Key] = pair.Value;
            }
        }
    }

    // 上書き用文言を登録.
    public static bool addOverwriteText(string textId, string text)
    {
        const char SEPARATE_CODE = '.';    // 区切り文字
        const char COLON_CODE = ':';    // 区切り文字
        // Splits at the first '.' or ':' into at most two parts: "ButtonLib.ok.title" gives
        // "ButtonLib" and "ok.title", while "ButtonLib" alone gives one part and returns false.
        string[] textIdSplit = textId.Split(new char[] { SEPARATE_CODE, COLON_CODE }, 2);

        // 解析失敗.
        if (textIdSplit.Length != 2)
        {
            return false;
        }

        // Enum.Parse throws for an unknown name, which is caught below; it is case-sensitive and
        // also accepts numeric text such as "0" for ButtonLib.
        try
        {
            // 該当文言辞書.
            Lib lib = (Lib)Enum.Parse(typeof(Lib), textIdSplit[0]);
            Dictionary<string, string> overwriteLib;

            if (overwriteDict.ContainsKey(lib))
            {
                overwriteLib = overwriteDict[lib];
            }
            else
            {
                overwriteLib = new Dictionary<string, string>();
                overwriteDict[lib] = overwriteLib;
            }

            // The text reaches dict only when mergeOverwrite runs, at the next load or at
            // fixOverwriteText.
            overwriteLib[textIdSplit[1]] = text;
        }
        catch
        {
            Debug.LogError("Error Enum Parse {0}", textId);
            return false;
        }
        return true;
    }

    // 文言辞書の上書き反映.
    public static void fixOverwriteText()
    {
        mergeOverwrite();
    }

	/// <summary>
	/// Receives the child that was found and the raw table text; how the text is applied is left to
	/// the caller.
	/// </summary>
	public delegate void overwriteChildTextDelegate( GameObject gameObject, string text );


	/// <summary>
	/// gameObject.name -> _childName.Text.String に _lib._key の内容を適用
	/// </summary>
	/// <param name="parent"></param>
	/// <param name="list"></param>
	/// <param name="func"></param>
	public static void overwriteChildText( GameObject parent, OverwriteChildParam[] list, overwriteChildTextDelegate func )
    {
        // A null parent does nothing; the list itself is iterated without a check.
        if( null == parent)
		{
			return;
		}

        foreach( OverwriteChildParam data in list )
		{
			// _key が空
			if( string.IsNullOrEmpty( data._key ) )
			{
				continue;
			}

			// カテゴリーが無かった.
			if( !dict.ContainsKey( data._lib ) )
			{
				continue;
			}

			// キーが無い
			XMLPlistContainer container = dict[ data._lib ];
			// The key must exist in the table's dictionary; overwrite texts count only once they
			// have been merged.
			if( !container.lib.ContainsKey( data._key ) )
			{
				continue;
			}

            // FindChild looks up a direct child by name, or a path separated by '/', relative to
            // parent.
            Transform buf = parent.transform.FindChild( data._childName );

            if( null == buf || null == buf.gameObject )
			{
				continue;
			}

			// Passes the dictionary value directly, not through the container's indexer.
			func( buf.gameObject, container.lib[ data._key ] );
		}
	}
}
#endregion
