/*
 * Dialog component that finds a title label and a progress slider under "DialogPanel" in Awake,
 * then lets callers set the progress, show or hide the progress bar, and replace or extend the
 * title. Title edits start from a base text captured in Awake: setTitleText replaces that base,
 * while setAddTitleText appends to it without storing the result.
 */
using UnityEngine;

public class DialogDownload : MonoBehaviour {
	protected UISlider _slider;
	protected Transform _dialogProgressTransform;
	protected UILabel _titleLabel;
	protected string _titleOriginalText;
	protected bool _activeProgress=true;
	
	/// <summary>
	/// Negative values are ignored, so the slider keeps its previous value; for example, -1 leaves
	/// it unchanged.
	/// </summary>
	public float progress { set {
			if (value<0f) {
				return;
			}
			if (_slider != null) {
				_slider.sliderValue=value;
			}
		} }

	protected void Awake() {
		Transform wk=gameObject.transform.Find("DialogPanel/Title");
		if(null != wk) {
			_titleLabel=wk.GetComponent<UILabel>();
			if(null != _titleLabel) {
				_titleOriginalText=_titleLabel.text;
			}
		}
		
		// Each missing piece ends Awake early and leaves _slider null, so the progress setter then
		// does nothing.
		_dialogProgressTransform=gameObject.transform.Find("DialogPanel/DialogProgress");
		if(null == _dialogProgressTransform) {
			return;
		}
	
		_slider=_dialogProgressTransform.GetComponent<UISlider>();
		if(null == _slider) {
			return;
		}
		_slider.sliderValue=0f;
	}
	
	void OnDialog () {
	}

	/**
	 * プログレスバーの表示制御.
	 * @param val 表示true/非表示false
	 * @return 成功true/失敗false
	 */
	public bool setActiveProgress(bool val)
	{ 
		if(null == _dialogProgressTransform) { 
			return false;
		}
		
		VersionUtility.SetActive(_dialogProgressTransform.gameObject, val) ;
		_activeProgress = val ;
		return true;
	}

	public bool setTitleText(string text)
	{ 
		if(null == _titleLabel) { 
			return false; 
		}
		// Title edits need the base text captured in Awake; if the label's text was null then,
		// both setters return false.
		if(_titleOriginalText == null) { 
			return false; 
		}

		// Also replaces the stored base, so later setAddTitleText calls append to this new text.
		_titleLabel.text = _titleOriginalText = text ;
		return true;		
	}
	
	public bool setAddTitleText(string text)
	{ 
		if(null == _titleLabel) { 
			return false; 
		}
		if(_titleOriginalText == null) { 
			return false; 
		}

		// The base is not updated, so appends do not accumulate: with base "A", adding "1" and
		// then "2" gives "A2".
		_titleLabel.text = _titleOriginalText + text;
		return true;		
	}
}
