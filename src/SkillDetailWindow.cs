/*
 * Fills a skill detail window from a SkillData.Info: name, description text and a row of rarity
 * icons. awakeWindow must run first to find the labels and rarity sprites and create the
 * rarityObject container. Setting Info then calls setRarity, which rebuilds the icon row, and
 * writes the labels, restoring their saved scale before fitting text to width. LabelTitle swaps
 * the title sprite.
 */
using UnityEngine;
using ObneRix;

public class SkillDetailWindow : PrefabWindowBase
{
	public static readonly string LEADER_SKILL_LABEL_NAME = "text_leader_skill.psd";
	public static readonly string HELPER_SKILL_LABEL_NAME = "text_suketto_skill";
	UILabel _nameLabel;
	UILabel _noteLabel;
	string _labelSpriteName;
	UISprite _rarity1Sprite;
	UISprite _rarity5Sprite;
	SkillData.Info _skillInfo;
	GameObject _skillRarityObject;
	Vector3 _rarity1DefaultPos;
	Vector3 _rarity5DefaultPos;
	string _labelTitle;
	UISprite _titleLabel;
	private	Vector3	_nameLabelScale;
	private	Vector3	_noteLabelScale;
	
	/// <summary>
	/// Fraction of an icon's local x scale used as the step between icons, so neighbouring icons
	/// overlap.
	/// </summary>
	const float OFFSET_VALUE = 0.7f;
	protected override void awakeWindow()
	{
		_nameLabel = getWidget<UILabel>("skill_name");
		_noteLabel = getWidget<UILabel>("skill_note");
		if (null != _nameLabel) {
			_nameLabelScale = _nameLabel.cachedTransform.localScale;
		}
		if (null != _noteLabel) {
			_noteLabelScale = _noteLabel.cachedTransform.localScale;
		}
		_rarity1Sprite = getWidget<UISprite>("skill_rare1");
		// The sprites' starting positions are kept as the row origins, and both sprites start
		// hidden.
		_rarity1DefaultPos = _rarity1Sprite.transform.localPosition;
		_rarity1Sprite.enabled = false;
		_rarity5Sprite = getWidget<UISprite>("skill_rare5");
		_rarity5DefaultPos = _rarity5Sprite.transform.localPosition;
		_rarity5Sprite.enabled = false;
		GUIManager manager = Singleton<GUIManager>.GetInstance();
		_skillRarityObject = manager.CreateObject("rarityObject", gameObject);
		_titleLabel = getWidget<UISprite>("titleLabel");
		_labelTitle = LEADER_SKILL_LABEL_NAME;
	}
	
	private void setRarity(int rare)
	{
		if (!_rarity5Sprite || !_rarity1Sprite) { return; } // データ未設定

		// Rarity is shown as five-icons followed by one-icons. Example: rare 7 gives one five-icon
		// at its default position, then p.x becomes r5x*0.7, and two one-icons at
		// _rarity1DefaultPos plus that offset and then r1x*0.7 further.
		int rare5Count = rare / 5;
		int rare1Count = rare % 5;

		Vector3 p = Vector3.zero;

		float r1x = _rarity1Sprite.transform.localScale.x;
		float r5x = _rarity5Sprite.transform.localScale.x;
		// If an earlier call filled the container, the two template sprites are moved back to the
		// window first, so only the clones are destroyed with the container before a fresh empty
		// one is made.
		if (VersionUtility.GetChildCount(_skillRarityObject.transform) > 0)
		{
			Singleton<GUIManager>.GetInstance().SetParent(gameObject, _rarity1Sprite.gameObject);
			Singleton<GUIManager>.GetInstance().SetParent(gameObject, _rarity5Sprite.gameObject);
			GameObject.Destroy(_skillRarityObject);
			_skillRarityObject = Singleton<GUIManager>.GetInstance().CreateObject("rarityObject", gameObject);
		}
		_skillRarityObject.transform.localPosition = Vector3.zero;
		_rarity1Sprite.enabled = false;
		_rarity5Sprite.enabled = false;
		Singleton<GUIManager>.GetInstance().SetParent(_skillRarityObject, _rarity1Sprite.gameObject);
		Singleton<GUIManager>.GetInstance().SetParent(_skillRarityObject, _rarity5Sprite.gameObject);

		// The template sprite is the first icon; each further icon is a clone parented to the
		// container.
		if (rare5Count > 0)
		{
			_rarity5Sprite.enabled = true;
			_rarity5Sprite.transform.localPosition = _rarity5DefaultPos + p;			
			p.x += r5x * OFFSET_VALUE;
			// DEBUG: 今の所ないと思うけど、位置調整できなそうだったので・・・。
			for (int i = 1; i < rare5Count; i++)
			{
				UISprite s = GameObject.Instantiate(_rarity5Sprite) as UISprite;
				Singleton<GUIManager>.GetInstance().SetParent(_skillRarityObject, s.gameObject);
				s.transform.localPosition = _rarity5DefaultPos + p;
				p.x += r5x * OFFSET_VALUE;
			}
		}

		if (rare1Count > 0)
		{
			_rarity1Sprite.enabled = true;
			_rarity1Sprite.transform.localPosition = _rarity1DefaultPos + p;
			p.x += r1x * OFFSET_VALUE;
			// DEBUG: 今の所ないと思うけど、位置調整できなそうだったので・・・。
			for (int i = 1; i < rare1Count; i++)
			{
				UISprite s = GameObject.Instantiate(_rarity1Sprite) as UISprite;
				Singleton<GUIManager>.GetInstance().SetParent(_skillRarityObject, s.gameObject);
				s.transform.localPosition = _rarity1DefaultPos + p;
				p.x += r1x * OFFSET_VALUE;
			}
		}
	}
	public string LabelTitle
	{
		get 
		{
			return _labelTitle;
		}
		set 
		{
			_labelTitle = value;
			if(_titleLabel != null)
			{
				_titleLabel.spriteName = value;
			}
		}
	}
	public SkillData.Info Info 
	{
		get 
		{
			return _skillInfo;
		}
		set 
		{
			_skillInfo = value;
			if (_skillInfo != null)
			{
				setRarity(_skillInfo.rare);
				if (_nameLabel != null) {
					// Scale is restored to the value saved in awakeWindow before the text is
					// fitted again, so each skill starts from the same size.
					_nameLabel.cachedTransform.localScale = _nameLabelScale;
					_nameLabel.text = _skillInfo.Name;
					Utility.AdjustTextWidth(_nameLabel, _nameLabel.lineWidth);
				}
				if (_noteLabel != null) {
					_noteLabel.cachedTransform.localScale = _noteLabelScale;
					_noteLabel.text = SkillInfoText.CreateSkillInfoText(_skillInfo);
					Utility.AdjustTextWidth(_noteLabel, _noteLabel.lineWidth);
				}
			}
			else
			{
				// A null Info clears both labels and, with rarity 0, hides every icon.
				setRarity(0);
				if (_nameLabel != null)
				{
					_nameLabel.text = string.Empty;
				}
				if (_noteLabel != null)
				{
					_noteLabel.text = string.Empty;
				}
			}
		}
	}
}
