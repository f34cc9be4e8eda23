/*
 * Moves one block sprite in a straight line from a start position to an end position, speeding up
 * by its acceleration while spinning, fading and scaling, then runs an end effect once its life
 * runs out. Init reads all settings from the MinoSpriteData and restores the rotation that Awake
 * stored, and Update then advances the sprite each frame. Depending on the end effect, the sprite
 * is hidden, or it places a mino into the quest matrix and flashes out, or it sends a skill attack
 * message and clears the target matrix cell.
 */
using UnityEngine;

public class MinoSprite : MonoBehaviour
{
    /// <summary>
    /// Per-sprite motion data; Update changes its speed every frame, and end effect 1 also changes
    /// its endEffect value.
    /// </summary>
    public MinoSpriteManager.MinoSpriteData _md;
    private UISprite _sprite;

    public Vector2 _direction = Vector2.zero;
    public float _timeElapsed = 0.0f;
    public float _movedLength = 0.0f;
    private Vector3 _originalScale = Vector3.zero;
    /// <summary>
    /// Rotation stored in Awake; Init puts it back, so any spin that Update added is undone each
    /// time Init runs.
    /// </summary>
    private Quaternion _backupRotate = Quaternion.identity;

	private ObnerixMain _obnerixMain;
    /// <summary>
    /// Stays null when no ObnerixMain is given, and the end effects then skip their matrix writes.
    /// </summary>
    private DRASANEX.ObnerixQuest.QuestMatrix _matrix;

    public void Init(MinoSpriteManager.MinoSpriteData md, ObnerixMain obnerixMain)
    {
        _md = md;
		_obnerixMain = obnerixMain;
		if(_obnerixMain != null){
			DRASANEX.ObnerixQuest.QuestEngine engine = _obnerixMain.Engine as DRASANEX.ObnerixQuest.QuestEngine;
        	_matrix = engine.Matrix as DRASANEX.ObnerixQuest.QuestMatrix;
		}else{
			_matrix = null;
		}
        _timeElapsed = 0.0f;
        _sprite = gameObject.GetComponent<UISprite>();
        // The color index picks the sprite, and any value outside 0 to 6 shows gray. The same
        // index later becomes the tetrimino type for end effect 1.
        switch (_md.color) {
            case 0:
                _sprite.spriteName = "BlockOrange";
                break;
            case 1:
                _sprite.spriteName = "BlockBlue";
                break;
            case 2:
                _sprite.spriteName = "BlockRed";
                break;
            case 3:
                _sprite.spriteName = "BlockGreen";
                break;
            case 4:
                _sprite.spriteName = "BlockPurple";
                break;
            case 5:
                _sprite.spriteName = "BlockYellow";
                break;
            case 6:
                _sprite.spriteName = "BlockSkyBlue";
                break;
            default:
                _sprite.spriteName = "BlockGray";
                break;
        }
        _originalScale = transform.localScale;
        transform.localRotation = _backupRotate;
        transform.position = Vector3.zero;
        
        transform.localPosition = new Vector3(_md.startPos.x, _md.startPos.y, 0f);
        // If start and end are the same point, this is a zero vector, and Update snaps the sprite
        // to the end on the first frame that moves it.
        _direction = (_md.endPos - _md.startPos).normalized;

        _movedLength = 0.0f;
        
		// The sprite starts fully transparent only when a fade-in is set.
		_sprite.color = new Color(1f, 1f, 1f, (_md.fadeInTime==0 ? 1f : 0f));

        // A startScale of exactly 1 skips scaling both here and in Update, so endScale then has no
        // effect.
        if (_md.startScale != 1f) {
            transform.localScale = new Vector3(_md.startScale * _originalScale.x, _md.startScale * _originalScale.y, 1f);
        }
    }

    void Awake()
    {
        _backupRotate = transform.localRotation;
    }

	// Use this for initialization
	void Start ()
    {
        _timeElapsed = 0.0f; 
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Speed grows linearly with acceleration. For example, speed 100, accell 50 and a 0.1 s
        // frame give speed 105 and a step of 10.5.
        _md.speed = _md.speed + _md.accell * Time.deltaTime;
        float moveMag = _md.speed * Time.deltaTime;
        _movedLength += moveMag;

        Vector2 lengthVector = _md.endPos - _md.startPos;
        // Once the distance travelled passes the segment length, the sprite is pinned at the end,
        // and elapsed time is raised to life so that the end effect fires on this same frame.
        if (lengthVector.magnitude < _movedLength) {
            transform.localPosition = new Vector3(_md.endPos.x, _md.endPos.y, 0f);
            //強引にlifeの以上な感じので暫定対応とさせて貰う
            if (_timeElapsed < _md.life) {
                _timeElapsed = _md.life;
            }
        }
        else {
            transform.localPosition = transform.localPosition + new Vector3(_direction.x * moveMag, _direction.y * moveMag, 0f);
            VersionUtility.Rotate(transform, Vector3.forward, _md.turnSpeed * Time.deltaTime);
        }

        // Fade-in takes priority, and fade-out is used only when fadeInTime is 0. For example,
        // fadeInTime 0.5 at 0.25 s elapsed gives alpha 0.5.
        if (_md.fadeInTime != 0f) {
            //fade in
            _sprite.color = new Color(1f, 1f, 1f, Mathf.Clamp01(_timeElapsed / _md.fadeInTime));
        }
        else if (_md.fadeOutTime != 0f) {
            //fadeout
           _sprite.color = new Color(1f, 1f, 1f, 1f - Mathf.Clamp01(_timeElapsed / _md.fadeOutTime));
        }

        if (_md.startScale != 1f) {
            float scale = Mathf.Lerp(_md.startScale*_originalScale.x, _md.endScale*_originalScale.y, _movedLength / (_md.endPos - _md.startPos).magnitude);
            transform.localScale = new Vector3(scale, scale, 1f);
        }
        _timeElapsed += Time.deltaTime;
        // This check holds on every frame from life onward, so each case either hides the object
        // or changes endEffect to move to a different step.
        if (_timeElapsed >= _md.life) {
            switch (_md.endEffect) {
                case 0:
                default:
                    VersionUtility.SetActive(gameObject, false);
                    break;
                case 1:
                    //ブロックを作って
                    DRASANEX.ObnerixCore.Mino mino = DRASANEX.ObnerixCore.MinoFactory.Create(new DRASANEX.ObnerixCore.sTetriminoInfo() { tetriminoType = (DRASANEX.ObnerixCore.TetriminoId.Type)_md.color }, DRASANEX.ObnerixCore.Orientation.Type.first);
                    if (_md.setAsStack) {
                        mino.SetMinoType(DRASANEX.ObnerixCore.MinoType.Type.stock);
                    }
                    if (_matrix != null) {
                        // Writes to the matrix only when the target cell lies inside its column
                        // and row counts.
                        if (0f <= _md.endMatrix.x && 0f <= _md.endMatrix.y
                            && _matrix.GetNumColumns() > _md.endMatrix.x
                            && _matrix.GetNumRows() > _md.endMatrix.y) {
                            _matrix.SetAt(mino, (int)_md.endMatrix.x, (int)_md.endMatrix.y);
                        }
                    }
                    //クリックSEなる
                    if (_md.playSE) {
                        SoundManager.PlaySE(SoundManager.SEID.ok_e);
                    }

                    // Switching to effect 2 makes later frames flash and hide the sprite instead
                    // of placing another mino.
                    _md.endEffect = 2;
                    break;
                case 2:
                    //ブロックを作ったら消す
                    if (_md.fadeOutTime != 0f) {
                        VersionUtility.SetActive(gameObject, false);
                    }
                    else {
                        if (_timeElapsed > _md.life + 0.5f)
                        {
                            VersionUtility.SetActive(gameObject, false);
                        }
                        else
                        {
                            _sprite.spriteName = "button_flash_effect";
                            // The flash fades over 0.4 s after life: at 0.2 s past life the alpha
                            // is 0.5. The object is hidden once more than 0.5 s have passed.
                            _sprite.color = new Color(1f, 1f, 1f, Mathf.Clamp01(1f - (_timeElapsed - _md.life) * 2.5f));
                        }
                    }
                    break;
				case 3:
                    //attackブロック置く
                    VersionUtility.SetActive(gameObject, false);
                    //エフェクト発動
                    DRASANEX.ObnerixQuest.PuzzleSkillEffectInfo info = new DRASANEX.ObnerixQuest.PuzzleSkillEffectInfo((int)DRASANEX.ObnerixCore.ObnerixReactionEffect.Xor.Add, new Vector2((float)(int)_md.endMatrix.x, (float)((int)_md.endMatrix.y + 1)));
                    DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(DRASANEX.ObnerixCore.ObnerixCmd.skillAttack, info);

                    if (_matrix != null) {
                        _matrix.SetAt((DRASANEX.ObnerixCore.Mino)null, (int)_md.endMatrix.x, (int)_md.endMatrix.y);
                    }
                    break;
            }
        }
	}
}
