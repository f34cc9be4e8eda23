/*
 * Adds a rotating sub-text and a banner image to a button. A subclass fills buttonInfoList,
 * usually through filterButtonInfo, then calls nextSubText, which picks the next in-period entry,
 * shows its message and resets the timer; nowInfoIndex and nowInfoSec hold that shared state.
 * AddGetBannerList passes the entries' banner names to iHomeTop, SetBanner caches textures from
 * the returned result, and setTexture shows whichever cached texture matches the current entry's
 * banner name.
 */
using System.Collections.Generic;
using UnityEngine;
using ObneRix;
using ObneRix.DataStream.ServerData.Home;

/// <summary>
/// インフォメーション表示つきボタン型フォーム画面共有クラス
/// </summary>
public abstract class HomeWidget_ButtonWithBannerBase : HomeWidget_ButtonBase
{
	protected abstract override string PrefabName { get; }
	protected abstract int SubTextLimitWidth { get; }

	protected List<ButtonInfo> buttonInfoList = new List<ButtonInfo>();
	protected UITexture badgeBannerTex;
	protected UILabel subLabel;
	/// <summary>
	/// -1 means no entry is shown; findButtonInfo then starts from entry 0.
	/// </summary>
	protected int nowInfoIndex = -1;
	/// <summary>
	/// Seconds the current entry has been shown; reset on every nextSubText call.
	/// </summary>
	protected float nowInfoSec = 0f;
	/// <summary>
	/// For a repeated key, the first texture added is kept and later ones are ignored.
	/// </summary>
	protected Dictionary<string, Texture2D> bannerTextureList = new Dictionary<string, Texture2D>();

	protected HomeWidget_ButtonWithBannerBase() { }

	/// <summary>
	/// ボタン生成後のコールバック、各バッジなどのオブジェクト更新
	/// </summary>
	/// <param name="button">生成したボタンルートオブジェクト</param>
	protected override void initButtonCallback(GameObject button)
	{
		var btn_tr = button.transform;

		var bannerTr = btn_tr.Find("Badge_Banner");
		if (null != bannerTr)
		{
			badgeBannerTex = bannerTr.GetComponentInChildren<UITexture>();
		}

		UILabel label = findObject<UILabel>(btn_tr, "Label");

		if (null != label)
		{
			// The main label gets fixed localized text, fitted to SubTextLimitWidth like the sub
			// label.
			label.text = LocalizedData.GetText(1300, "home_button_achievement", false);
			Utility.AdjustTextWidth(label, this.SubTextLimitWidth);
		}

		this.subLabel = findObject<UILabel>(btn_tr, "subLabel");

		if (null != this.subLabel)
		{
			// Blank until nextSubText finds an entry in its period.
			this.subLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// 次の(吹き出しの)テキストを表示する
	/// </summary>
	protected void nextSubText()
	{
		var last = this.nowInfoIndex;
		// When no entry is in its period the index becomes -1 and the sub label keeps its previous
		// text.
		this.nowInfoIndex = this.findButtonInfo(this.buttonInfoList, this.nowInfoIndex);
		this.nowInfoSec = 0.0f;

		if (0 <= this.nowInfoIndex)
		{
			this.setSubText(this.buttonInfoList[this.nowInfoIndex]);
		}

		// The banner is refreshed only on a change, so going from 0 to -1 clears it, while staying
		// on the same entry does not.
		if (last != this.nowInfoIndex)
		{
			this.setTexture();
		}
	}

	protected void setSubText(ButtonInfo bi)
	{
		if (null == this.subLabel || null == bi)
		{
			return;
		}

		this.subLabel.text = bi.message ?? string.Empty;
		Utility.AdjustTextWidth(this.subLabel, this.SubTextLimitWidth);
	}

	/// <summary>
	/// ホームボタンタグからバナー情報受け取り、反映させる
	/// </summary>
	/// <param name="banner"></param>
	public void SetBanner(GetBanner.Result banner)
	{
		if (null == banner || null == banner.resultParamDic)
		{
			return;
		}

		foreach (var bi in this.buttonInfoList)
		{
			if (null == bi.bannerName)
			{
				continue;
			}

			GetBanner.ResultParam rp = null;
			// Entries whose banner is missing from the result are skipped.
			if (!banner.resultParamDic.TryGetValue(bi.bannerName, out rp))
			{
				continue;
			}

			if (!this.bannerTextureList.ContainsKey(rp.filename))
			{
				this.bannerTextureList.Add(rp.filename, rp.texture);
			}
		}

		// Refreshing here shows a texture that arrives after its entry is already on screen.
		this.setTexture();
	}

	/// <summary>
	/// 現在表示中のボタン情報のバナーをバッジバナーにセットする
	/// </summary>
	protected void setTexture()
	{
		if (null == this.badgeBannerTex)
		{
			return;
		}

		var tex = this.getTexture();
		
		if (null == tex)
		{
			// With no texture for the current entry the banner is hidden and emptied.
			this.badgeBannerTex.enabled = false;
			this.badgeBannerTex.mainTexture = null;
		}
		else
		{
			// The same texture is not reassigned.
			if (tex.Equals(this.badgeBannerTex.mainTexture))
			{
				return;
			}
			this.badgeBannerTex.mainTexture = tex;
			this.badgeBannerTex.enabled = true;
		}
	}

	private Texture2D getTexture()
	{
		if (0 > this.nowInfoIndex)
		{
			return null;
		}

		if (this.buttonInfoList.Count <= this.nowInfoIndex)
		{
			return null;
		}

		var bi = this.buttonInfoList[this.nowInfoIndex];

		if (null == bi.bannerName)
		{
			return null;
		}

		// An empty banner name means the entry has no banner.
		if (string.Empty == bi.bannerName)
		{
			return null;
		}

		Texture2D texture = null;
		if (!this.bannerTextureList.TryGetValue(bi.bannerName, out texture))
		{
			return null;
		}

		return texture;
	}

	protected void AddGetBannerList()
	{
		var list = new List<string>();

		foreach (var bi in this.buttonInfoList)
		{
			if (null == bi.bannerName)
			{
				continue;
			}

			// Only non-empty names are requested; if several entries share a name, it is added
			// once per entry.
			if (string.Empty == bi.bannerName)
			{
				continue;
			}

			list.Add(bi.bannerName);
		}

		iHomeTop.AddGetBannerList(list.ToArray());
	}
}
