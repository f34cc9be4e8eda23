using UnityEngine;
/**
 * バトルシーンのSE用マネージャ
 */
public class BattleSeManager : MonoBehaviour {

	public const int CATEGORY_HERO = 0;
	public const int CATEGORY_ENEMY = 1;
	public const int CATEGORY_SKILL = 2;

	public const int ENEMY_INDEX = 4;

	public class Info {
		public SoundManager.SEID id;
		public bool isUse;
		public float time;
		public int category;
		public int seIndex;
	}

	private bool isPause = false;
	private int count = 0;

	/// <summary>
	/// A fixed pool of 64 slots. When every slot is in use, Regist logs an error and drops the
	/// sound.
	/// </summary>
	Info[] data = new Info[64];


	/// <summary>
	/// Indexed by the SEID value. GetTiming rejects IDs outside the array length.
	/// </summary>
	public float[] TIMING = new float[110];

	public void Awake() {
		for (int i=0; i<data.Length; i++) {
			data[i] = new Info();
		}//for
	}//

	public void Update() {
		if( isPause ){
			return;			// ポーズ中
		}//

		count++;
		float deltaTime = Time.deltaTime;
		// Each sound plays in the first frame after its delay reaches zero or below, so a delay of
		// 0 plays on the next Update.
		foreach(Info i in data){
			if( i.isUse ){
				i.time -= deltaTime;
				if( i.time <= 0 ) {
					SoundManager.PlayBattleSE(i.id, i.category, i.seIndex, 1, 1);
					i.isUse = false;
				}//if
			}//if
		}//foreach
	}//public void Update()

	/**
	 *  @brief SEの再生タイミングを登録する
	 *  @param id SEのid
	 *  @param time SEまでの時間
	 */
	public void Regist(SoundManager.SEID id, float time, int category, int index){
		// Takes the first free slot. The same sound can be queued more than once.
		foreach(Info i in data){
			if( !i.isUse ){
				i.id = id;
				i.isUse = true;
				i.time = time;
				i.category = category;
				i.seIndex = index;
				return;
			}//if
		}//foreach
		Debug.LogError("BattleSeManagerのバッファがたりない");
	}//public void Regist()

	/**
	 *  @brief SEのタイミングを取得する
	 *  @param id SEのid
	 *  @return SEタイミング
	 */
	public float GetTiming(SoundManager.SEID id){
		if( (int)id < 0 || TIMING.Length <= (int)id ){
			Debug.LogError("BattleSeManager error");
			return 0;
		}//if
		return TIMING[(int)id];
	}//public float GetTiming()

	public void Pause(){
		isPause = true;
	}//

	public void Resum(){
		isPause = false;
	}//

	/// <summary>
	/// Drops pending sounds without playing them. Sounds already playing are not touched.
	/// </summary>
	public void Cancel(){
		foreach(Info i in data){
			i.isUse = false;
		}//foreach

	}//public void Cancel()

}//public class BattleSeManager
