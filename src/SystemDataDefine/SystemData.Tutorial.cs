using System;

public partial class SystemData
{
	/// <summary>
	/// チュートリアルの進行(TutorialInfo.tutorialPhase). 値はGameFirst.Phaseと同じです.
	/// </summary>
	public enum TutorialPhase
	{
		/// <summary> チュートリアルバトルに勝った(名前入力へ進んだ) </summary>
		BattleWin_e = (int)GameFirst.Phase.NameEntry_e,
	}

	/// <summary>
	/// 合成チュートリアルの強制(TutorialInfo.forceCombine). 値はNoticeType.COMBINEに続きます.
	/// </summary>
	public enum CombineMode
	{
		/// <summary> 引き継ぎ後にもう一度合成を案内する </summary>
		TutorialRe_e = (int)NoticeType.COMBINE.COMPLETE + 1,
	}
}
