using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// ローカル通知の管理を行うヘルパクラス
/// 注意:ここで行われるローカル通知の操作は、ローカルのAndroidにしか対応していない
/// </summary>
public class LocalNotificationHelper
{
	#region private変数
	private const string	lunchQuestKey 	= "LunchQuest";
	private const string	dinnerQuestKey	= "DinnerQuest";
	private const string	dailyQuestKey	= "DailyQuest";
	private const uint		lunchStartTime 	= 11;
	private const uint		lunchEndTime	= 13;
	private const uint		dinnerStartTime	= 20;
	private const uint		dinnerEndTime	= 22;
	private const uint		dailyQuestNotifyTime = 7*60+30;
	
	static private Dictionary< string, int > keyPair 		= new Dictionary<string, int>(){ { lunchQuestKey, 1 }, { dinnerQuestKey, 2 }, { dailyQuestKey, 3 }, {"StaminaMax", 4} };
	static private bool initialized = false;
	static System.DateTime UNIX_EPOCH = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	#endregion

	public static void Awake(){
		if( initialized ) {
			return;
		}

		int maxId = 0;
		foreach( int val in keyPair.Values ){
			if( maxId > val )
				continue;

			maxId = val;
		}

		for( int i=0; i<PacketBase._notifyKeylist.Length; ++i ){
			string key = PacketBase._notifyKeylist[i];
			keyPair.Add ( key, ++maxId );
		}

		initialized = true;
	}

	/// <summary>
	/// ローカル通知を全てリセットする
	/// </summary>
	public static void ResetLocalNotifications()
	{
		ClearLocalNotifications();
	}

	/// <summary>
	/// ローカル通知を全て削除する
	/// </summary>	
	public static void ClearLocalNotifications()
	{
		#if UNITY_ANDROID
		int numberOfKey = keyPair.Count;
		if( 0 < numberOfKey ) {
			int[] keyIds = new int[keyPair.Count];
			keyPair.Values.CopyTo(keyIds, 0);
			PluginInterface.CancelAllLocalNotifications(keyIds);
		}
		
		// 通知をクリアする
		PluginInterface.ClearLocalNotifications();
		#endif
	}

	/// <summary>
	/// 当該キーのローカル通知が登録されているかどうかを取得する
	/// </summary>
	/// <returns>登録されている場合true</returns>
	/// <param name="key">Key.</param>	
	public static bool CheckScheduledNotification(string key)
	{
		bool result = false;
		int keyId   = -1;
		
		#if UNITY_ANDROID
		try
		{
			// キー
			keyId = GetKeyPairId(key);
			
			// 当該ローカル通知が登録されているかどうか
			result = PluginInterface.CheckScheduledNotification(key, keyId);
		}
		catch(Exception e)
		{
			Debug.LogError( e.ToString() );
			result = false;
		}
		#endif
		
		return result;
	}

	/// <summary>
	/// 受信したローカル通知かどうかを判定する
	/// </summary>
	/// <returns><c>true</c>, 受信した通知の場合<c>false</c>.</returns>
	/// <param name="key">Key.</param>	
	public static bool CheckReceivedNotification(string key)
	{
		bool result = false;
		
		#if UNITY_ANDROID
		// キー
		int keyId = GetKeyPairId(key);
		
		// 受信した通知か
		result = PluginInterface.CheckReceivedNotification(key, keyId);
		#endif
		
		return result;
	}
	
	/// <summary>
	/// ローカル通知の登録を行う
	/// </summary>
	/// <param name="key"></param>
	/// <param name="data"></param>
	/// <param name="message"></param>
	/// <param name="fireDate"></param>
	/// <param name="repeat"></param>		
	public static void EntryLocalNotification(string key, string data, string message, DateTime fireDate, LocalNotificationUnit.CalendarUnit repeat=0)
	{
		// 通知するか
		if(!SystemData.Option.notification) {
			return ;
		}
		
		#if UNITY_ANDROID

		// キー
		int keyId = GetKeyPairId(key);
		
		// ローカル通知を行う時刻
		if(fireDate.Kind == DateTimeKind.Local) {
			fireDate = fireDate.ToUniversalTime();
		}
		System.TimeSpan timeSpan = fireDate - UNIX_EPOCH;
		
		// ローカル通知の登録
		PluginInterface.AndroidNotification param = new PluginInterface.AndroidNotification();
		param.id			= keyId; 											// OS間で共通に識別できる数値をキーとして設定
		param.tag			= key;		 										// タグとしてキーを利用する
		param.alarmEpochTime= (long)timeSpan.TotalMilliseconds;					// エポック時間
		param.title			= string.Empty;										// 通知を行う際のタイトル
		param.message		= message;											// 通知を行う際のメッセージ
		param.sound			= true;												// サウンド再生
		param.data			= data;												// プッシュ通知を選択した際に利用する情報
		param.repeatInterval= (int)repeat;										// 通知を繰り返す間隔（デフォルトは何もしない）
		PluginInterface.ScheduleLocalNotification( param ); 					// 当該ローカル通知を登録する
		#endif
	}

	/// <summary>
	/// キーに対応する識別子を取得する
	/// </summary>
	/// <returns>The key pair identifier.</returns>
	/// <param name="key">Key.</param>
	private static int GetKeyPairId(string key)
	{
		int Id = 0;
		if( !keyPair.TryGetValue ( key, out Id ) ) {
			Debug.LogError( "failed EntryLocalNotification. not found key from." );
			return 0;
		}

		return Id;
	}

	/// <summary>
	/// 当該ローカル通知をキャンセルする
	/// </summary>
	/// <param name="key">Key.</param>
	public static void CancelLocalNotification(string key)
	{
		int keyId = GetKeyPairId(key);
		
		#if UNITY_ANDROID
		PluginInterface.CancelLocalNotification(key, keyId);
		#endif

	}

	/// <summary>
	/// 当該ローカル通知の登録データを取得する
	/// </summary>
	/// <returns>The scheduled notification data.</returns>
	/// <param name="key">Key.</param>	
	public static string GetScheduledNotificationData(string key)
	{
		// キー
		int keyId = GetKeyPairId(key);
		
		var data = "";
		#if UNITY_ANDROID
		data = PluginInterface.GetScheduledNotificationData(key, keyId);
		#endif
		
		return data;
	}

	/// <summary>
	/// 受信したノーティフィケーションをクリアする
	/// </summary>
	public static void ClearReceivedNotifications()
	{
		#if UNITY_ANDROID
		// 受信したノーティフィケーションをクリアする
		PluginInterface.ClearLocalNotifications();
		#endif
	}
	
	#region ユーティリティ系

	/// <summary>
	/// デイリークエスト通知
	/// </summary>
	public static void EntryDailyQuest()
	{
		{
			var strWindow = Localization.instance;
			// 次の日付
			DateTime notifyDate = DateTime.Today.AddDays(1).AddMinutes(dailyQuestNotifyTime);
			
			// 日付
			DateTime dt = DateTime.SpecifyKind(notifyDate, DateTimeKind.Local);
			
			// キーコードの取得
			string tagKey	= string.Empty;
			string message  = string.Empty;
			string message2 = string.Empty;

			switch (dt.DayOfWeek) {
				case DayOfWeek.Sunday:
				tagKey		= "SundayQuest";
				break;
				
			case DayOfWeek.Monday:
				tagKey		= "MondayQuest";
				break;
				
			case DayOfWeek.Tuesday:
				tagKey		= "TuesdayQuest";
				break;
				
			case DayOfWeek.Wednesday:
				tagKey		= "WednesdayQuest";
				break;
				
			case DayOfWeek.Thursday:
				tagKey		= "ThursdayQuest";
				break;
				
			case DayOfWeek.Friday:
				tagKey		= "FridayQuest";
				break;
				
			case DayOfWeek.Saturday:
				tagKey		= "SaturdayQuest";
				break;
			}
			
			if(dt.DayOfWeek == DayOfWeek.Sunday) {
				message2	= strWindow.Get("SundayQuestMessage");
			}
			else {
				message 	= strWindow.Get("DailyQuestMessage");
				message2	= string.Format( message, strWindow.Get(tagKey) );
			}
			
			EntryLocalNotification( dailyQuestKey, "dailyQuestValue", message2, dt );
		}
	}

	/// <summary>
	/// ランチクエスト
	/// </summary>
	public static void EntryLanchQuest()
	{
		var strWindow = Localization.instance;
		// 今日の時刻
		System.DateTime tommorow = DateTime.Today.AddHours( lunchStartTime );
		// ローカル時刻を指定する
		var fireDate = DateTime.SpecifyKind( tommorow, DateTimeKind.Local );
		
		var message = strWindow.Get("LanchQuestMessage");
		EntryLocalNotification( lunchQuestKey, "lunchQuestValue", message, fireDate.AddDays(1) );
	}

	/// <summary>
	/// ディナークエスト
	/// </summary>
	public static void EntryDinnerQuest()
	{
		var strWindow = Localization.instance;
		// 今日の時刻
		DateTime dt = DateTime.Today.AddHours( dinnerStartTime );
		// ローカル時刻を指定する
		var fireDate = DateTime.SpecifyKind( dt, DateTimeKind.Local );
		
		string message = strWindow.Get("DinnerQuestMessage");
		EntryLocalNotification( dinnerQuestKey, "dinnerQuestValue", message, fireDate.AddDays(1) );
	}

	public static void SetLocalNotification()
	{
		SystemData.StateInfo state = SystemData.State;
		// 通知IDを取得
		int id = state._notificationId;
		
		string PrevNotifyDate = state._prevNotifyDate;
		//  今日
		var Today = DateTime.Now;
		if( PrevNotifyDate==string.Empty ){
			EntryLanchQuest();
			state._prevNotifyDate = Today.ToString();
		}
		else{
			var PrevDT	= DateTime.Parse(PrevNotifyDate);
			int Year	= Today.Year  - PrevDT.Year;
			int Month	= Today.Month - PrevDT.Month;
			int Day		= Today.Day   - PrevDT.Day;
			
			if( Year > 0 || Month > 0 || Day > 0 ){
				if( ++id > 2 ){
					id = 0;
				}
			}
			
			if( id == 0 ){
				EntryLanchQuest();
			}
			else if( id == 1 ){
				EntryDinnerQuest();
			}
			else {
				EntryDailyQuest();
			}
			
			state._notificationId = id;
			state._prevNotifyDate = Today.ToString();
		}

		SystemData.State = state;
	}

	#endregion
}
