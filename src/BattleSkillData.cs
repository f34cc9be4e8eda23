/*
 * Holds serialized skill effect data keyed by Data.id. Each Data has four OnePiece arrays chosen
 * by size (SMALL or LARGE) and range (RANGE or simple), plus a set of shakes. The name and time
 * queries first pick an array through GetOnePiece and then flatten it. Each time query adds one
 * entry per effect name, so its result lines up index by index with the matching GetEffectName
 * output. Every flattening query passes attribute 0.
 */
using UnityEngine;
using System.Collections.Generic;


/**
 * スキル用データクラス
 */
public class BattleSkillData : MonoBehaviour {
	
	// NormalType
	public enum Mode {	 // 仕様ではAttか?とあった
		/// <summary>
		/// With None_e, OnePiece ignores the attribute and returns normal or hitNormal.
		/// </summary>
		None_e, 
		Attr_e 
	}//public enum Mode 


	public enum EffectType {
		None_e,
		Hit_e,			// 自機に発射
		ShotStraight_e,	// 敵単体
		TargetALL_e,	// 敵全体
		HighLowALL_e	// 高低差全体
	}//public enum EffectType 

	/// <summary>
	/// GetPiece returns null for any size other than these two, while GetShake treats every size
	/// except LARGE as small.
	/// </summary>
	public const int SMALL	= 1;
	public const int LARGE	= 2;
	
	/// <summary>
	/// Any range value other than RANGE selects the simple arrays, pieceLS or pieceSS. LOW and HIGH
	/// select names in GetHighLowName.
	/// </summary>
	public const int SIMPLE	= 0;
	public const int RANGE	= 1;
	public const int LOW		= 0;
	public const int HIGH		= 1;
	
	public Data[] data = new Data[1];

	/// <summary>
	/// Concatenates the names of all pieces in order; pieces named [a] and [b, c] give [a, b, c].
	/// </summary>
	public string[] GetEffectName(int veffect, int sml, int range)
	{
		OnePiece[] dataret = GetOnePiece(veffect, sml, range);
		List<string> ret = new List<string>();
		string[] tmp = null;
		for(int i=0;i<dataret.Length;i++){
			tmp = dataret[i].GetEffectName(0); 
			for(int j=0;j<tmp.Length;j++){
				ret.Add(tmp[j]);
			}//for
		}//for

		return ret.ToArray();

	}//public string[] GetEffectName()

	/// <summary>
	/// Same as the overload above, but pieces of any other type are skipped.
	/// </summary>
	public string[] GetEffectName(int veffect, int sml, int range, EffectType type)
	{
		OnePiece[] dataret = GetOnePiece(veffect, sml, range);
		List<string> ret = new List<string>();
		string[] tmp = null;
		for(int i=0;i<dataret.Length;i++){
			if( dataret[i].type == type ){
				tmp = dataret[i].GetEffectName(0); 
				for(int j=0;j<tmp.Length;j++){
					ret.Add(tmp[j]);
				}//for
			}//if
		}//for

		return ret.ToArray();

	}//public string[] GetEffectName()


	/// <summary>
	/// Lengths follow hit names here, whereas GetHitTime counts effect names, so the two arrays
	/// match only when each piece has as many hit names as effect names.
	/// </summary>
	public string[] GetHitName(int veffect, int sml, int range, EffectType type)
	{
		OnePiece[] dataret = GetOnePiece(veffect, sml, range);
		List<string> ret = new List<string>();
		string[] tmp = null;
		for(int i=0;i<dataret.Length;i++){
			if( dataret[i].type == type ){
				tmp = dataret[i].GetHitName(0); 
				for(int j=0;j<tmp.Length;j++){
					ret.Add(tmp[j]);
				}//for
			}//if
		}//for

		return ret.ToArray();

	}//public string[] GetHitName()

	/**
	 * 発射タイミングの配列
	 */
	public float[] GetFireTime(int veffect, int sml, int range)
	{
		// One TIME per effect name; a piece with 2 names and time 0.5 adds [0.5, 0.5].
		OnePiece[] dataret = GetOnePiece(veffect, sml, range);
		List<float> ret = new List<float>();
		string[] tmp = null;
		for(int i=0;i<dataret.Length;i++){
			tmp = dataret[i].GetEffectName(0); 
			for(int j=0;j<tmp.Length;j++){
				ret.Add(dataret[i].TIME);
			}//for
		}//for

		return ret.ToArray();
	}//public float[] GetFireTime()

	public float[] GetFireTime(int veffect, int sml, int range, EffectType type)
	{
		OnePiece[] dataret = GetOnePiece(veffect, sml, range);
		List<float> ret = new List<float>();
		string[] tmp = null;
		for(int i=0;i<dataret.Length;i++){
			if( dataret[i].type == type ){
				tmp = dataret[i].GetEffectName(0); 
				for(int j=0;j<tmp.Length;j++){
					ret.Add(dataret[i].TIME);
				}//for
			}//if
		}//for

		return ret.ToArray();
	}//public float[] GetFireTime()
	
	/// <summary>
	/// Counts effect names, not hit names, so it lines up with GetEffectName for the same type.
	/// </summary>
	public float[] GetHitTime(int veffect, int sml, int range, EffectType type)
	{
		OnePiece[] dataret = GetOnePiece(veffect, sml, range);
		List<float> ret = new List<float>();
		string[] tmp = null;
		for(int i=0;i<dataret.Length;i++){
			if( dataret[i].type == type ){
				tmp = dataret[i].GetEffectName(0); 
				for(int j=0;j<tmp.Length;j++){
					ret.Add(dataret[i].HITTIME);
				}//for
			}//if
		}//for

		return ret.ToArray();
	}//public float[] GetHitTime()

	/**
	 * 表示設定ごとの配列を取る
	 */
	public OnePiece[] GetOnePiece(int veffect, int sml, int range){
		// The first Data with a matching id wins; later entries with the same id are never
		// reached.
		for(int i=0;i<data.Length;i++){
			if( data[i].id == veffect ){
				return GetPiece(data[i], sml, range);
			}//if
		}//for
		return null;
	}//public OnePiece GetOnePiece()

	public OnePiece[] GetPiece( Data data, int sml, int range)
	{
		switch(sml){
		case SMALL:
			if( range == RANGE ){
				return data.pieceSR;
			}//if
			return data.pieceSS;
		case LARGE:
			if( range == RANGE ){
				return data.pieceLR;
			}//if
			return data.pieceLS;
		}//switch

		return null;
	}//public OnePiece[] GetPiece()

	/**
	 * スキルデータのチェック
	 */
	public bool CheckData(int veffect){
		for(int i=0;i<data.Length;i++){
			if( data[i].id == veffect ){
				return true;
			}//if
		}//for
		return false;
	}//public bool CheckData(int veffect)

	/// <summary>
	/// LARGE keeps shake times unchanged. Other sizes move each shake 1 earlier and drop any that
	/// reach 0 or less, so 1.5 becomes 0.5 while 1.0 is dropped. An id found with every shake
	/// dropped gives an empty array, and an unknown id gives null.
	/// </summary>
	public Shake[] GetShake(int veffect, int sml){
		float gap = sml==LARGE ? 0 : -1;
		Shake tmp = null;
		List<Shake> ret = new List<Shake>();
		for(int i=0;i<data.Length;i++){
			if( data[i].id == veffect ){
				for(int j=0;j<data[i].shake.Length;j++){
					if( 0 < data[i].shake[j].time+gap ){
						// Adjusting a copy leaves the stored serialized shake unchanged.
						tmp = new Shake(data[i].shake[j]);
						tmp.time += gap;
						ret.Add(tmp);
					}//if
				}//for
				
				
				return ret.ToArray();
			}//if
		}//for
		return null;
	}//

	[System.Serializable]
	public class OnePiece {
		public Mode mode;
		public EffectType	type;					// 発射タイプ
		public float		time;					//  タメから発射までの時間
		public float		hitTime;				//  発射からヒットまでの時間
		public string[]		normal = new string[1];	//  エフェクト名(なし)
		public string[]		earth = new string[1];	//  エフェクト名(土)
		public string[]		water = new string[1];	//  エフェクト名(水)
		public string[]		fire = new string[1];	//  エフェクト名(火)
		public string[]		wind = new string[1];	//  エフェクト名(風)
		public string[]		dark = new string[1];	//  エフェクト名(闇)
		public string[]		light = new string[1];	//  エフェクト名(光)
		public string[]		all = new string[1];	//  エフェクト名(7色)
		public string[]		hitNormal = new string[1];	//  エフェクト名(なし)
		public string[]		hitEarth = new string[1];	//  エフェクト名(土)
		public string[]		hitWater = new string[1];	//  エフェクト名(水)
		public string[]		hitFire = new string[1];	//  エフェクト名(火)
		public string[]		hitWind = new string[1];	//  エフェクト名(風)
		public string[]		hitDark = new string[1];	//  エフェクト名(闇)
		public string[]		hitLight = new string[1];	//  エフェクト名(光)
		public string[]		hitAll = new string[1];	//  エフェクト名(7色)
		public string[]		high = new string[1];			//  エフェクト名(高)
		public string[]		low = new string[1];			//  エフェクト名(低)

		public EffectPlayer.TargetType target = EffectPlayer.TargetType.My_e;
		
		public EffectType TYPE	{ get { return type; } }
		public float TIME { get { return time; } }
		
		public float HITTIME { get { return hitTime; } }
		
		public EffectPlayer.TargetType TT { get { return target; } }

		/// <summary>
		/// Attributes 0 to 7 select the arrays below; any other value returns null unless mode is
		/// None_e.
		/// </summary>
		public string[] GetEffectName(int attribute)
		{
			if( mode == Mode.None_e ){
				return normal;
			}//if

			switch(attribute){
			case 0: return normal;
			case 1: return earth;
			case 2: return water;
			case 3: return fire;
			case 4: return wind;
			case 5: return dark;
			case 6: return light;
			case 7: return all;
			}//switch
			
			return null;
		}//public string[] GetEffectName()
		
		public string[] GetHitName(int attribute)
		{
			if( mode == Mode.None_e ){
				return hitNormal;
			}//if
			
			switch(attribute){
			case 0: return hitNormal;
			case 1: return hitEarth;
			case 2: return hitWater;
			case 3: return hitFire;
			case 4: return hitWind;
			case 5: return hitDark;
			case 6: return hitLight;
			case 7: return hitAll;
			}//switch
			
			return null;
		}//public string[] GetHitName()

		public string[] GetHighLowName(int highLow)
		{
			switch(highLow){
			case LOW: 	return GetLowName();
			case HIGH:	return GetHighName();
			}//switch
			return null;
		}//public string[] GetHighLowName()

		public string[] GetHighName()
		{
			return high;
		}//public string[] GetHighName()

		public string[] GetLowName()
		{
			return low;
		}//public string[] GetLowName()



	}//public class OnePiece 

	[System.Serializable]
	public class Shake {
		public float time;		// 揺れ時間
		public float shakeWidth;	// 揺れ幅
		public float length;		// 計算用
		public Shake(Shake tmp){
			this.time = tmp.time;
			this.shakeWidth = tmp.shakeWidth;
			this.length = tmp.length;
		}
	}//public class Shake {
	
	/// <summary>
	/// The L and S prefix is the size and the R or S suffix is ranged or simple, as picked by
	/// GetPiece.
	/// </summary>
	[System.Serializable]
	public class Data {
		public int 	id;
		public OnePiece[]		pieceLR = new OnePiece[1];
		public OnePiece[]		pieceLS = new OnePiece[1];
		public OnePiece[]		pieceSR = new OnePiece[1];
		public OnePiece[]		pieceSS = new OnePiece[1];
		public Shake[]			shake =  new Shake[1];

		
	}//public class Data 
	
	
}//public class BattleSkillData : MonoBehaviour {
