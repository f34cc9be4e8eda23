/*
 * Extends the monster display scene with composition result effects. StartScene reads the
 * SuperSkillUp bit from the scene parameters. SetUserMonsterDataInfo builds the detail window and
 * hands it this display, the pre-composition info and the result info, in that order. UpdateScene
 * starts the window's count-up once the fade has ended. The window calls SetLevelUp on each level
 * gained and SetSkillLevelUp at the end, while DisplayResult skips straight to the final state and
 * jumps both effect animations to their last frame.
 */
using UnityEngine;

public class CombinedMonsterDisplay : MonsterDisplay
{
	/// <summary>レベルアップ時の演出となるオブジェクト</summary>
	private GameObject _levelUpPrefab;
	/// <summary>スキルレベルアップ演出となるオブジェクト</summary>
	private GameObject _skillUpPrefab;
	/// <summary>合成画面での経験値表示</summary>
	private CombinedMonsterDetailWindow _combineDetail;
	/// <summary>演出が終了しているか</summary>
	private bool _isEndPerformance = false;
	/// <summary>スキルレベルが上がるか</summary>
	private bool _isSkillLevelUp = false;
	/// <summary>現在のレベルアップの数</summary>
	private int _countLevel = 0;

	public bool IsEndResult
	{
		get { return _isEndPerformance; }
	}

	public bool IsLoadError
	{
		get { return _isError; }
	}

	/// <summary>シーンを始める前の処理</summary>
	protected override void StartScene()
	{
		MonsterDisplay.Param param = getIO<MonsterDisplay.Param>();

		base.StartScene();

		// 合成条件にスキルレベルUPのフラグが立っているか判定
		if ((param.nAddSuccessCondition & (int)EAddSuccessCondition.SuperSkillUp_e) == (int)EAddSuccessCondition.SuperSkillUp_e)
		{
			_isSkillLevelUp = true;
		}
	}

	/// <summary>シーンアップデート</summary>
	protected override void UpdateScene()
	{
		base.UpdateScene();

		if(sceneIsFadeEnd() && _combineDetail != null)
		{
			_combineDetail.CountUpStart();
		}
	}

	/// <summary>シーンの終了</summary>
	protected override void DestroyScene()
	{
		base.DestroyScene();

		// The detail object created in SetUserMonsterDataInfo is destroyed here along with the
		// scene.
		if(_combineDetail != null)
			Destroy(_combineDetail.gameObject);
		_combineDetail = null;
		_skillUpPrefab = null;
		_levelUpPrefab = null;
	}

	/// <summary>
	/// シーンを抜ける時に呼ばれる関数
	/// </summary>
	public override void Exit()
	{
		base.Exit();

		if (_skillUpPrefab != null) Destroy(_skillUpPrefab);
		if (_levelUpPrefab != null) Destroy(_levelUpPrefab);
	}

	/// <summary>モンスターのデータをスクリプトに設定する</summary>
	public override void SetUserMonsterDataInfo(UserMonsterData.Info info)
	{
		MonsterDisplay.Param param = getIO<MonsterDisplay.Param>();
		param.mInfo = info;
		_mInfo = param.mInfo;

		if (param.isShowInfo)
		{
			// Any earlier detail window is discarded first, so calling this again replaces the
			// window instead of stacking another.
			if (_detailObject != null)
			{
				GameObject.Destroy(_detailObject);
				_detailWindow = null;
				_combineDetail = null;
			}

			// 表示用情報を外部から設定
			MonsterData.Info dataInfo = _mInfo == null ? null : _mInfo.mstData;
			string resourceName = "monster_detail";
			// Equipment monsters with an open slot use the equip layout and window class. Others
			// use monster_detail_z for the simple detail type and monster_detail otherwise.
			if (dataInfo != null && dataInfo.SpecialParam_IsAvailableSubSlot())
			{
				// 装着スロットが開放されている装備タイプのモンスターであれば、拡張UIを利用する
				resourceName = "monster_detail_equip";
				_detailObject = SceneBase._guiMng.InstantiateUI(resourceName, null);
				_combineDetail = _detailObject.AddComponent<CombinedEquipmentDetailWindow>();
			}
			else
			{
				// モンスター本体側に _mInfo をセッターで渡すとスキルレベルの計算がおかしくなるため、「_mInfo = param.mInfo」 であえて代入を行う
				// その計算していない生の情報をスクリプトに渡します
				resourceName = param.eDetailType != MonsterDetailWindow.DetailType.simple_e ? "monster_detail" : "monster_detail_z";
				_detailObject = SceneBase._guiMng.InstantiateUI(resourceName, null);
				_combineDetail = _detailObject.AddComponent<CombinedMonsterDetailWindow>();
			}

			_detailWindow = _combineDetail;
			// The order matters: MonsterDisplay and PreInfo must be in place before the Info
			// setter, which reads mPreInfo to build the count-up baseline.
			_combineDetail.MonsterDisplay = this;
			_combineDetail.PreInfo = _mPreInfo;
			_combineDetail.Info = _mInfo;
			_combineDetail.DetailViewType = param.eDetailType;
		}
	}

	/// <summary>
	/// スキルレベルが上がる場合、合成画面にて演出を表示する。
	/// </summary>
	public void SetSkillLevelUp()
	{
		// レベルアップのコンポーズならば必ず終了状態がセットされる
		_isEndPerformance = true;

		// スキルレベルが上がらない時はここで終了(このifはTRUEにセットされた後は、コンポーズが終了するまで常に一定)
		if (_isSkillLevelUp == false)
			return;

		// 装着スロットが開放されている装備タイプのモンスターの場合、スキルレベルUP演出を行わない
		if (_mInfo != null && _mInfo.mstData.SpecialParam_IsAvailableSubSlot())
		{
			return;
		}
		
		destroySuccessEffect();

		// スキルレベルアップしたときのプレハブの生成
		_skillUpPrefab = SceneBase._resMng.CreateObject("Prefabs/UI/", "ComposeSkillLevelUp");
		// Local position and scale are read before reparenting and written back after, so the
		// prefab keeps its own placement under the UI root.
		Vector3 position = _skillUpPrefab.transform.localPosition;
		Vector3 scale = _skillUpPrefab.transform.localScale;

		sceneAddObject(SceneBase._uiSysRoot, _skillUpPrefab);
		sceneSetLayer(_skillUpPrefab, SceneBase.LAYER_TYPE.UI);
		_skillUpPrefab.transform.localPosition = position;
		_skillUpPrefab.transform.localScale = scale;
		// Stop then Play restarts the animation from its beginning.
		_skillUpPrefab.animation.Stop();
		_skillUpPrefab.animation.Play();
	}

	/// <summary>
	/// レベルアップ演出をするゲームオブジェクト、レベルが上がる度にこの関数が実行される
	/// </summary>
	/// <param name="value">レベルの差分</param>
	public void SetLevelUp(int value)
	{
		Vector3 position = Vector3.zero;
		Vector3 scale = Vector3.zero;

		UISprite[] sp = new UISprite[2];
		string[] objectName = { "string_number_01", "string_number_10" };
		// Local x positions for one-digit and two-digit counts, in that order.
		float[] objectX = { -110f, -90f };

		// レベルが上がっていない時
		if( _mInfo.level <= _mPreInfo.level || _countLevel == value)
			return;

		// 演出オブジェクトが生成されていない時、生成する
		if(_levelUpPrefab == null)
		{
			_levelUpPrefab = SceneBase._resMng.CreateObject("Prefabs/UI/", "ComposeLevelup");
			position = _levelUpPrefab.transform.localPosition;
			scale = _levelUpPrefab.transform.localScale;
			
			sceneAddObject(SceneBase._uiSysRoot, _levelUpPrefab);
			sceneSetLayer(_levelUpPrefab, SceneBase.LAYER_TYPE.UI);
			_levelUpPrefab.transform.localPosition = position;
			_levelUpPrefab.transform.localScale = scale;
			// Placement is adjusted only once, when the prefab is first created.
			SceneBase._screen.setMultiAspectBottom(_levelUpPrefab, SceneBase._screen.offsetY / 2);
		}
		
		int newValue = value;
		
		// Remembering the shown count lets a repeated call with the same value return early
		// without restarting the animation.
		_countLevel = newValue;
		
		// 変更値のセット
		for(int i = 0; i < objectName.Length; i++)
		{
			sp[i] = _levelUpPrefab.transform.Find(objectName[i] + "/string").GetComponent<UISprite>();
			// Digits are written lowest first: 12 gives string_2 on the ones sprite and string_1
			// on the tens sprite. Only the two lowest digits are set.
			sp[i].spriteName = "string_" + (newValue % 10);
			newValue = newValue / 10;
		}
		
		position = _levelUpPrefab.transform.localPosition;
		// A single digit hides the tens sprite and uses x -110; 10 and above show both sprites at
		// x -90.
		if(value < 10)
		{
			sp[1].enabled = false;
			position.x = objectX[0];
		}
		else
		{
			sp[1].enabled = true;
			position.x = objectX[1];
		}
		
		_levelUpPrefab.transform.localPosition = position;
		_levelUpPrefab.animation.Stop();
		_levelUpPrefab.animation.Play();
	}

	/// <summary>演出を飛ばし、終了時の値をゲームオブジェクトにセットする</summary>
	public void DisplayResult()
	{
		string clipName = string.Empty;

		// スキップ処理の呼び出し
		_combineDetail.Skip();
		
		// スキルレベルアップがTRUEかつスキルレベルアッププレハブが生成されていない時、生成する
		if (_isSkillLevelUp == true && _skillUpPrefab == null)
		{
			// Creates the skill-up effect if the count-up never reached it; SetSkillLevelUp still
			// skips equipment monsters.
			SetSkillLevelUp();
		}
		
		if(_skillUpPrefab != null)
		{
			clipName = _skillUpPrefab.animation.clip.name;
			// Setting normalizedTime to 1 and sampling puts the effect at its final frame without
			// playing it.
			_skillUpPrefab.animation[clipName].normalizedTime = 1;
			_skillUpPrefab.animation.Sample();
		}
		
		// レベルアップが行われている時、レベルアップしたプレハブを表示させる
		if(_mPreInfo.level < _mInfo.level)
		{
			// Passes the total gain; SetLevelUp returns early if that count is already shown.
			SetLevelUp(_mInfo.level - _mPreInfo.level);
		}
		
		if(_levelUpPrefab != null)
		{
			clipName = _levelUpPrefab.animation.clip.name;
			_levelUpPrefab.animation[clipName].normalizedTime = 1;
			_levelUpPrefab.animation.Sample();
		}

		// 演出終了状態をON
		_isEndPerformance = true;
	}

	/// <summary>モンスタースクリプトに表示されてるかどうか</summary>
	public bool IsLoadMonster()
	{
		// Reports false until the monster script exists; the detail window's LoadWait_e phase
		// polls this each frame.
		if(_monsterScript == null)
		{
			return false;
		}
		
		// モンスターが読み込まれているかどうか
		return _monsterScript.IsLoaded;
	}
}
