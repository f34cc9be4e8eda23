/*
 * Splits a text containing [image:...] and [monster:...] tags into an ordered list of
 * BannerWindowData elements, loads the images that the banner elements name, and returns the list
 * as the scene result. StartScene stores the input text and moves to convert_e. UpdateScene then
 * runs ConvertText, starts the GetBanner sub-scene through GetBanner(), and waits.
 * EndSubSceneNotify copies the loaded textures onto the matching elements by url and moves to
 * exit_e. On the next update, elementList is wrapped in a Result with none_e and the scene ends.
 * elementList is the state that all these steps share.
 */
using System;
using System.Collections.Generic;

/// <summary> 
/// 画像付きダイアログ変換
/// </summary>
public class ImageDialogConverter : SceneBase
{
	#region パブリック系型定義
	/// <summary> 実行パラメータ </summary>
	public new class Param
	{
		/// <summary> 変換元の文字列 </summary>
		public string originalText;   // 文字列
	}
	/// <summary> 結果受け取り用構造体  </summary>
	public new class Result : EndResult
	{
		/// <summary> エラー </summary>
		public enum Error
		{
			none_e       = 0,	// エラー無し
			not_complete_e = -1, // 未完成
		};
		/// <summary> コンストラクタ </summary>
		/// <param name="eList">要素リスト</param>
		/// <param name="error">エラー</param>
		public Result(List<BannerWindowData> eList,Error error) : base((int)error)
		{
			// The list is kept by reference, so the caller receives the same element objects whose
			// textures were filled in.
			this.elementList = eList;
		}
		/// <summary> 要素リスト </summary>
		public List<BannerWindowData> elementList;
		
	}
	#endregion
	// 定数
	private const string START_TAG  = "[";
	private const string IMAGE_START_TAG = "[image:";
	private const string ICON_START_TAG = "[monster:";
	/// <summary>
	/// It is recognised only inside an [image: tag, between the image name and the closing ].
	/// </summary>
	private const string LINK_START_TAG = "|link:";
	private const string END_TAG    = "]";

	// 状態
	private enum Phase
	{
		waiting_e,     // 待機
		convert_e,		//変換
		getBanner_e, 	// バナー取得
		waitGetBanner_e,// バナー取得待機
		exit_e,			// 終了
	};
	/// <summary>
	/// It holds waiting_e, the enum's first value, until StartScene runs. waiting_e and
	/// waitGetBanner_e do nothing in UpdateScene, so waitGetBanner_e advances only when
	/// EndSubSceneNotify sets exit_e.
	/// </summary>
	private Phase phase;

	// ローカル変数
	private Result result;
	private string originalText = string.Empty;

	private List<BannerWindowData> elementList = new List<BannerWindowData>();
	
	/// <summary> 開始処理  シーンマネージャーから呼ばれる </summary>
	protected override void StartScene()
	{
		Param param = getIO<Param>();
		this.originalText = param.originalText;

		phase = Phase.convert_e;
	}

	/// <summary> 更新処理 シーンマネージャーから呼ばれる </summary>
	protected override void UpdateScene()
	{
		switch (phase) {
		case Phase.waiting_e:
			break;
			
		case Phase.convert_e:  
			ConvertText();	//テキストの整理
			phase = Phase.getBanner_e;
			break;
			
		case Phase.getBanner_e:  
			// GetBanner returns false only when elementList is null. In that case no sub-scene is
			// started and the scene goes straight to exit_e.
			if(GetBanner()){
				phase = Phase.waitGetBanner_e;
			}
			else{
				phase = Phase.exit_e;
			}
			break;
		case Phase.waitGetBanner_e:
			break;
			
		case Phase.exit_e:
			result = new Result(elementList,Result.Error.none_e);
			sceneExit(result);
			break;
		}
	}
	/// <summary> 破棄処理  シーンマネージャーから呼ばれる </summary>
	protected override void DestroyScene()
	{
	}
	/// <summary> サブシーンから現在のシーンに返る  呼び出した相手から戻り値の受け取りを行う  </summary>
	/// <param name="result">戻り値</param>
	/// <param name="endScene">終了報告をしてきたシーンの参照ポインタ</param>
	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		System.Type type = endScene.GetType();

		// バナー取得結果
		if (type == typeof(GetBanner)) {
			// 結果を取得
			var res = result as GetBanner.Result;							
			if (res != null && elementList != null) {
				foreach (var data in elementList) {
					// Elements that are not banners, and banners whose url the sub-scene did not
					// return, keep their current texture.
					if (!res.resultParamDic.ContainsKey(data.url)) {
						continue;
					}

					// テクスチャをセット
					data.bunner = res.resultParamDic [data.url].texture;
				}
			}

			// This is set even when the result is missing or of another type, so the scene
			// finishes once GetBanner reports back.
			this.phase = Phase.exit_e;
		}
	}

	/// <summary>
	/// 文字列の整理
	/// </summary>
	private void ConvertText()
	{
		// With no text the list is left as it was, so the result is whatever elementList already
		// held, which is empty on first use.
		if (string.IsNullOrEmpty (originalText))
			return;
		if (elementList == null)
			elementList = new List<BannerWindowData> ();
		
		elementList.Clear ();

		string targetStr = originalText;
		int lastIndex = 0;
		// [が最初に出てくるindex
		int index = targetStr.IndexOf (START_TAG);
		
		// チェックする文字列の長さ
		int checkLen = 0;

		// [なのか[image:なのか[monster:なのか
		BannerWindowData.ElementType type = GetTagType (targetStr, lastIndex, out index);
		// Each pass emits the plain text before the tag, then the tag's element, and then moves
		// lastIndex past the closing ]. For example, "ab[image:x.png|link:url]cd" has its tag at
		// 2, the name from 9, |link: at 14 and ] at 23. It gives the text "ab", a banner built
		// from "x.png" and "url", and then the trailing text "cd" from 24.
		while (index >= 0) {
			// チェックする文字列の長さ
			checkLen = index;

			// テキストの方が存在しているか
			if (lastIndex < checkLen) {
				var data = new BannerWindowData (BannerWindowData.ElementType.text_e, targetStr.Substring (lastIndex, checkLen - lastIndex), string.Empty);
				elementList.Add (data);
			}
			
			if (type == BannerWindowData.ElementType.banner_e) {
				// image文字列以降
				lastIndex = checkLen + IMAGE_START_TAG.Length;
				// link文字列の位置がある
				int linkIndex = targetStr.IndexOf (LINK_START_TAG, lastIndex);
				// ]が出てくるのはここが最初
				checkLen = targetStr.IndexOf (END_TAG, lastIndex);
				// The link part is used only when |link: lies after the start of the name and
				// before the first ]. A |link: that belongs to a later tag fails the second test,
				// and everything up to ] becomes the name.
				if (lastIndex < linkIndex && linkIndex < checkLen) {
					int linkStrIndex = linkIndex + LINK_START_TAG.Length;
					var data = new BannerWindowData (BannerWindowData.ElementType.banner_e, 
				    	                            targetStr.Substring (lastIndex, linkIndex - lastIndex), 
				        	                        targetStr.Substring (linkStrIndex, checkLen - linkStrIndex));
					elementList.Add (data);
				} else if (lastIndex < checkLen) {
					var data = new BannerWindowData (BannerWindowData.ElementType.banner_e, targetStr.Substring (lastIndex, checkLen - lastIndex), string.Empty);
					elementList.Add (data);
				}
				else {
					// A missing ], where IndexOf gives -1, or an empty name ends parsing here.
					// lastIndex then points just past "[image:", so the rest of the text becomes
					// the final text element.
					break;
				}
			}
			else if (type == BannerWindowData.ElementType.monsterIcon_e) {
				// monster文字列以降
				lastIndex = checkLen + ICON_START_TAG.Length;
				// ]が出てくるのはここが最初
				checkLen = targetStr.IndexOf (END_TAG, lastIndex);
				if (lastIndex < checkLen) {
					var data = new BannerWindowData (BannerWindowData.ElementType.monsterIcon_e, targetStr.Substring (lastIndex, checkLen - lastIndex), string.Empty);
					elementList.Add (data);
				}
				else {
					break;
				}
			}
			
			lastIndex = checkLen + END_TAG.Length;

			// 次の解析
			type = GetTagType (targetStr, lastIndex, out index);
			
		}

		// This element is always appended, even when it is empty, for example when the text ends
		// right after a ].
		var textData = new BannerWindowData (BannerWindowData.ElementType.text_e, targetStr.Substring (lastIndex), string.Empty);
		elementList.Add (textData);
		
	}
	
	/// <summary>
	/// タグの種類を取得
	/// </summary>
	/// <returns>タグの種類</returns>
	private BannerWindowData.ElementType GetTagType(string msg, int startIndex, out int tagIndex)
	{
		// The loop walks each [ from startIndex and stops at the first one that also starts an
		// image or monster tag, so plain [ characters stay part of the text. For example, in
		// "a[b][image:x]" the [ at 1 is skipped and the one at 4 matches. When no special tag
		// remains, the search reaches -1, which equals the IndexOf result of the missing tag.
		// tagIndex then comes back as -1, and the caller's loop ends whatever type is returned.
		tagIndex = -1;
		BannerWindowData.ElementType type = BannerWindowData.ElementType.none_e;

		if (string.IsNullOrEmpty (msg))
			return type;
		
		// 画像のタグの位置
		int bannerIndex = msg.IndexOf (IMAGE_START_TAG, startIndex);
		// モンスターアイコンのタグの位置
		int podIconIndex = msg.IndexOf (ICON_START_TAG, startIndex);
		// [の位置
		int normalTagIndex = startIndex;
		int tempTagIndex;
		do {
			// [の取得
			tempTagIndex = msg.IndexOf (START_TAG, normalTagIndex);

			// バナータグ
			if (tempTagIndex == bannerIndex) {
				tagIndex = bannerIndex;
				type = BannerWindowData.ElementType.banner_e;
				break;
			}
			
			// モンスターアイコンタグ
			if (tempTagIndex == podIconIndex) {
				tagIndex = podIconIndex;
				type = BannerWindowData.ElementType.monsterIcon_e;
				break;
			}
			
			// その他のタグ
			normalTagIndex = tempTagIndex + START_TAG.Length;
		} while(tempTagIndex >= 0);
		
		return type;
	}


	/// <summary>
	/// バナーの取得
	/// </summary>
	/// <returns>作業開始できたらtrue</returns>
	private bool GetBanner()
	{
		if (this.elementList == null)
			return false;

		// It collects the url of every banner element in list order. The array is empty when the
		// text has no image tags, and the sub-scene is still started.
		List<string> targetList = new List<string> ();
		foreach (var data in this.elementList) {
			if (data.type != BannerWindowData.ElementType.banner_e)
				continue;
			
			targetList.Add (data.url);
		}
		
		var subParam = new GetBanner.Param ();
		subParam.filenames = targetList.ToArray ();
		entrySubScene<GetBanner> (subParam);

		return true;
	}
}
