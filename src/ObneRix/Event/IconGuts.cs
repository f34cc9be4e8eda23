namespace ObneRix.Event
{
	/// <summary>
	/// 気合アイコンクラス
	/// </summary>
    public class IconGuts : IconBase
	{
	}	//class IconGuts
}	//namespace ObneRix.Event
