/*
 * Holds static shared state for a WiFi battle of up to three players: the NetWiFiObject in each
 * player slot, references to the local object, the host object and the lobby, plus each player's
 * penalty minos, loser flag and rank. Objects register through SetNetWiFiObject as they appear and
 * leave through ClearNetWifiObject, or all at once through DeleteAll, which ends in Clear. Send
 * methods forward to the local object, and setters such as SetAnyString, which an RPC calls, bring
 * received data back here. IsError reads the counters and the lobby, and its stricter checks apply
 * only after BattleStartErrorCheck sets the battle-start flag. When a player loses, the host also
 * works out ranks and sends the rank list.
 */
using UnityEngine;
using DRASANEX.ObnerixCore;
using TNet;


public class NetWiFiObjectUtil
{
	// Delegates ----------------------------------------------------
	
	public delegate void AnyStringReceiverCallback(string str);
	
	
	// Private variables ----------------------------------------------------
	

	// プレイヤーの最大人数
	const int	LobbyPlayerMax = 3;
	
	// 各プレイヤーのオブジェクト参照
	static NetWiFiObject[]	mNetWiFiObj = new NetWiFiObject[LobbyPlayerMax];
	
	// 自分のオブジェクト参照
	static NetWiFiObject	mNetWifiObjMine = null;
	
	// ホストオブジェクト参照
	static NetWiFiObject 	mNetWifiObjHost = null;
	
	// 負けオブジェクト参照
	static NetWiFiObject	mNetWifiObjLoser = null;
	
	// ロビー参照
	static MultiPlayLobby	mMultiPlayLobby = null;
	
	// 最大プレイヤー数
	static int		mMaxPlayers = 0;
	
	// 検出オブジェクト数
	static int		mNumObjects = 0;
	
	// おじゃまミノ数
	static int[]	mPenaltyMino = new int[LobbyPlayerMax];
	
	// 負けフラグ
	static bool[]	mLoser = new bool[LobbyPlayerMax];
	
	// 順位
	static int[]	mRank = new int[LobbyPlayerMax];
	
	// アプリ一時停止中
	static bool		mAppPauseOther = false;
	
	// 検出エラー
	static bool		mFindError = false;
	
	// １人プレイよ
	static bool		mSoloMode = false;
	
	// バトル開始
	static bool		mBattleStart = false;
	
	// 任意文字列受信コールバック
	static AnyStringReceiverCallback	mAnyStringCallback = null;
	

	
	// オブジェクト登録
	public static void SetNetWiFiObject(NetWiFiObject obj, int playerID)
	{
		// Out-of-range IDs are ignored, so the slot arrays are only indexed with 0 to 2 here.
		if( playerID < 0 || playerID >= LobbyPlayerMax ) {
			return;
		}
		
		// 自分ならメンバへ保持しておく
		if( obj.tno.isMine ) {
			// The lobby reference is taken only from the local object, so it stays null until this
			// player's own object registers.
			mNetWifiObjMine = obj;
			
			// MultiPlayLobbyを取得して保持しておく
			mMultiPlayLobby = mNetWifiObjMine.GetMultiPlayLobby();
		}
		
		// ホストならメンバへ保持しておく
		if( obj.IsHost() ) {
			mNetWifiObjHost = obj;
		}
		
		// 自プレイヤーIDはマネージャが保持したリストのインデクスに対応している
		if( mNetWiFiObj[playerID] == null ) {
			// A new slot raises both counters, but a duplicate only replaces the reference and
			// leaves the counts unchanged.
			mNetWiFiObj[playerID] = obj;
			mMaxPlayers++;
			// Unlike mNumObjects, mMaxPlayers is not lowered on unregister, so it records how many
			// objects registered since the last Clear; IsError compares the lobby's player count
			// against it.
			mNumObjects++;
		} else {
			Debug.LogError("Duplicate NetWiFiObject:"+playerID);
			mNetWiFiObj[playerID] = obj;
		}
	}
	
	// オブジェクト登録解除
	public static void ClearNetWifiObject(NetWiFiObject obj)
	{
		// Only the first slot that matches is cleared, and mNumObjects drops only when a match is
		// found.
		for( int i = 0; i < LobbyPlayerMax; i++ ) {
			if( mNetWiFiObj[i] == obj ) {
				mNetWiFiObj[i] = null;
				mNumObjects--;
				break;
			}
		}
		if( mNetWifiObjHost == obj ) {
			mNetWifiObjHost = null;
		}
		if( mNetWifiObjMine == obj ) {
			mNetWifiObjMine = null;
		}
	}
	
	// クリア
	public static void Clear()
	{
		for( int i = 0; i < LobbyPlayerMax; i++ ) {
			mNetWiFiObj[i] = null;
			mPenaltyMino[i] = 0;
			mLoser[i] = false;
			mRank[i] = 0;
		}
		mMaxPlayers = 0;
		mNumObjects = 0;
		mNetWifiObjHost = null;
		mNetWifiObjMine = null;
		mNetWifiObjLoser = null;
		mMultiPlayLobby = null;
		mAppPauseOther = false;
		mFindError = false;
		mSoloMode = false;
		mBattleStart = false;
		mAnyStringCallback = null;
	}
	
	// 自分を作成
	public static void MakeMine()
	{
		// AssetFolderのmyResourcesフォルダ配下にNetWiFiObjectのプレハブが必要
		TNManager.Create("WiFi/NetWiFiObject", true);
	}
	
	// 全て削除
	public static void DeleteAll()
	{
		// 登録されている場合は消す
		for( int i = 0; i < LobbyPlayerMax; ++i ) {
			// Registered objects are destroyed first; their thumbnails are deactivated before
			// DestroySelf.
			if( mNetWiFiObj[i] != null ) {
				if( mNetWiFiObj[i].GetMatrixThumb() != null ) {
					mNetWiFiObj[i].GetMatrixThumb().SetActive(false); // コンストラクタで作ったものが残らないように
				}
				mNetWiFiObj[i].DestroySelf();
				mNetWiFiObj[i] = null;
			}
		}
		
		// GameObjectを名前指定で探してDestroyする
		// nameを書き換えておくことで1フレーム間は再Findしても見つからないようになります
		// ★念のため繰り返しFindしてDestroyするようにしておく
		for(int i = 0; i < LobbyPlayerMax; ++i) {
			// Renaming each object before destroying it means the next Find in this loop returns a
			// different object and not the one already being removed. The loop runs at most three
			// times.
			GameObject go = GameObject.Find("NetWiFiObject");
			if( go != null ) {
				NetWiFiObject obj = go.GetComponent<NetWiFiObject>();
				if( obj != null ) {
					go.name = "NetWiFiObject(delete)";
					if( obj.GetMatrixThumb() != null ) {
						obj.GetMatrixThumb().SetActive(false); // コンストラクタで作ったものが残らないように
					}
					obj.DestroySelf();
				}
			}
		}
		
		// Clear resets every slot, counter and flag, including the solo mode flag and the string
		// callback.
		Clear ();
	}
	
	
	// 自分のオブジェクト参照を取得
	public static NetWiFiObject GetMine()
	{
		return mNetWifiObjMine;
	}
	
	// オブジェクト参照を取得
	public static NetWiFiObject Get(int playerid)
	{
		// No range check: playerid must be 0 to 2, or the array access throws.
		return mNetWiFiObj[playerid];
	}
	
	
	// ホストかどうか
	public static bool IsHost()
	{
		if( mNetWifiObjMine == null ) {
			return false;
		}
		return mNetWifiObjMine.IsHost();
	}
	
	// ホストがみつかっているかどうか
	public static bool hostExists()
	{
		return (null != mNetWifiObjHost);
	}
	
	// バトルが開始しているかどうか
	public static bool isBattleStart()
	{
		return mBattleStart;
	}
	
	
	
	// エラーチェック。ゲーム開始前に使う
	public static bool IsError()
	{
		// A find error always counts as an error, even in solo mode.
		if( mFindError == true ) {
			return true;
		}
		
		// 以下は「ネットワークからの切断エラー」
		
		// 1人プレイ
		if( mSoloMode == true ) {
			// エラーにしない
			return false;
		}
		
		// 開始後に検出オブジェクト数が1以下
		if( mBattleStart == true && mNumObjects <= 1 ) {
			// After the start, one object or fewer means the opponents have disconnected. For
			// example, after the start three objects registered and two unregistered, which leaves
			// mNumObjects at 1.
			return true;
		}
		
		// 開始後に自分のオブジェクトが見つからない
		if( mBattleStart == true && mNetWifiObjMine == null ) {
			return true;
		}
		
		// 開始後にホストのオブジェクトが見つからない
		if( mBattleStart == true && mNetWifiObjHost == null ) {
			return true;
		}
		
		// 開始後にロビーがなくなった
		if( mBattleStart == true && mMultiPlayLobby == null ) {
			return true;
		}
		
		// ロビーと比較
		if( mMultiPlayLobby != null ) {
			// ソケットエラー等で切れたらロビーはエラーフラグを立てる
			if( mMultiPlayLobby.isError == true ) {
				return true;
			}
			
			// ロビーの人数と満タンと比較
			if( mMultiPlayLobby.GetPlayerCount() < mMaxPlayers ) {
				return true;
			}
			
			// ロビーのプレイ人数が1人以下
			if( mMultiPlayLobby.GetPlayerCount() <= 1 ) {
				return true;
			}
		}

		return false;
	}
	
	
	// 開始時のエラーチェック 開始した一度だけ呼んで開始時に切れていないかを調べる
	public static void BattleStartErrorCheck()
	{
		// The flag is set even in solo mode, which turns on the post-start checks in IsError.
		mBattleStart = true;
		
		// 1人プレイなら検査しない
		if( mSoloMode == true ) {
			return;
		}
		
		// ホストが存在するかどうか
		if( mNetWifiObjHost == null ) {
			// 検出エラー
			mFindError = true;
			return;
		}
		
		// 自分が存在するかどうか
		if( mNetWifiObjMine == null ) {
			// 検出エラー
			mFindError = true;
			return;
		}
	}
	
	
	
	// ポーズ通知を送る
	public static void SendAppPause()
	{
		if( mNetWifiObjMine == null ) {
			return;
		}
		mNetWifiObjMine.SendAppPause();
	}
	
	// 他プレイヤーのポーズ状態を取得
	public static bool IsAppPauseOther()
	{
		return mAppPauseOther;
	}
	
	// 他プレイヤーのポーズ状態を設定
	public static void SetAppPauseOther(bool flg)
	{
		mAppPauseOther = flg;
	}
	
	
	// 検出エラーを設定
	public static void SetFindError(bool flg)
	{
		mFindError = flg;
	}
	
	// １人プレイモードを設定
	public static void SetSoloMode(bool flg)
	{
		mSoloMode = flg;
	}
	
	// １人プレイモードを取得
	public static bool GetSoloMode()
	{
		return mSoloMode;
	}
	
	
	// 任意文字列を送信
	public static void SendAnyString(string str)
	{
		if( mNetWifiObjMine == null ) {
			return;
		}
		mNetWifiObjMine.SendAnyString(str);
	}
	
	// 任意文字列の受信登録
	public static void SetAnyStringReceiver(AnyStringReceiverCallback callback)
	{
		mAnyStringCallback = callback;
	}
	
	// 任意文字列受信処理 RPCから呼ばれます
	public static void SetAnyString(string str)
	{
		// コールバック設定されていなければ動かない
		if( mAnyStringCallback == null ) {
			return;
		}
		
		mAnyStringCallback(str);
	}
	
	
	// 負けを送信
	public static void SendLose()
	{
		if( mNetWifiObjMine == null ) {
			return;
		}
		mNetWifiObjMine.SendLose();
		// The local player is also recorded as a loser, so a host that loses runs the ranking
		// itself.
		SetNetWiFiObjectLoser(mNetWifiObjMine); // 自分でも負けた判定にする
	}
	
	// 自分が負けたかどうか
	public static bool IsMineLose()
	{
		if( mNetWifiObjMine == null ) {
			return false;
		}
		return mNetWifiObjMine.IsLose();
	}
	
	// 負け設定
	public static void SetNetWiFiObjectLoser(NetWiFiObject obj)
	{
		// Without a local object nothing is recorded, not even the loser flag.
		if( mNetWifiObjMine == null ) {
			return;
		}
		
		// プレイヤーIDを確認
		int id = obj.GetPlayerID();
		if( id < 0 || id >= LobbyPlayerMax ) {
			return;
		}
		
		// ホストなら順位を決定する
		if( mNetWifiObjMine.IsHost() ) {
			// Ranking runs only on the host; clients just set the loser flag and receive ranks
			// through SetRank.
			MultiPlayLobby lb = mNetWifiObjMine.GetMultiPlayLobby();
			
			// 既に負けた人数をカウント
			int livecnt = 0;
			// Counts earlier losers only: this player's flag is set after the rank is computed.
			for( int i = 0; i < LobbyPlayerMax; i++ ) {
				if( mLoser[i] == true ) {
					livecnt++;
				}
			}
			
			// 順位を決める 何人残っていたか、で求める
			mRank[id] = lb.GetPlayerCount() - livecnt; // 最初に負けた人は人数が一番多い
			
			// 生き残った最後の人（順位がありえない数）ならトップにする
			if( mRank[id] == 2 ) {
				// ★ホスト以外にしかこない（生存者数を数えている関係上ホストが倒れる前にも上の処理が走っていたらここに来ない）
				// ★生存者は１位なのがわかっているので未決定のどちらかに１位を設定する
				for( int i = 0; i < lb.GetPlayerCount(); i++ ) {
					// Rank 2 means one survivor is left, so the first slot below the player count
					// that has no rank gets 1. For example, ranks {3,2,0} become {3,2,1}.
					if( mRank[i] == 0 ) {
						mRank[i] = 1;
						break;
					}
				}
			}
			
			// 順位のリスト送信
			string	lststr = string.Empty;
			for( int i = 0; i < LobbyPlayerMax; i++ ) {
				// Builds a trailing-comma list of all three slots, for example "3,2,1,".
				lststr = lststr + mRank[i] + ",";
			}
			mNetWifiObjMine.SendRank(lststr);
		}
		
		// 負けリストに記録する
		mLoser[id] = true;
		
		// 最初に負けたオブジェクト参照を記録(リプレイ用のものがほしいだけ)
		if( mNetWifiObjLoser == null ) {
			// Only the first loser is kept; later losses don't replace it.
			mNetWifiObjLoser = obj;
		}
	}

	// 最初に負けたオブジェクト参照の取得（リプレイ用のものがほしいだけ）
	public static NetWiFiObject GetLoser()
	{
		return mNetWifiObjLoser;
	}

	// 対象プレイヤーが負けたかどうか
	public static bool IsLoser(int playerID)
	{
		// No range check: playerID must be 0 to 2.
		return mLoser[playerID];
	}
	
	
	// 順位を取得
	public static int GetRank(int playerID)
	{
		return mRank[playerID];
	}
	
	// 順位を設定
	public static void SetRank(int playerID, int rank)
	{
		// No range check: playerID must be 0 to 2.
		mRank[playerID] = rank;
	}

	
	
	// 準備通知を送信
	public static void SendReady()
	{
		if( mNetWifiObjMine == null ) {
			return;
		}
		mNetWifiObjMine.SendReady();
	}
	
	// 全クライアントの準備通知をもらっているかどうか
	public static bool IsReadyClientAll()
	{
		int readycnt = 0;
		
		if( mNetWifiObjMine == null ) {
			return false;
		}
		
		MultiPlayLobby lb = mNetWifiObjMine.GetMultiPlayLobby();
		
		// Only registered non-host objects that report ready are counted.
		for( int i = 0; i < LobbyPlayerMax; i++ ) {
			if( mNetWiFiObj[i] == null ) {
				continue;
			}
			if( mNetWiFiObj[i].IsHost() ) {
				continue; // ホストは除く
			}
			if( mNetWiFiObj[i].IsReady() ) {
				readycnt++;
			}
		}
		
		// The host is excluded from the lobby count. For example, with 3 players, 2 ready clients
		// return true.
		if( readycnt >= (lb.GetPlayerCount()-1) ) {
			return true;
		}
		
		return false;
	}
	
	
	// 開始通知を送信
	public static void SendStart()
	{
		for( int i = 0; i < LobbyPlayerMax; i++ ) {
			if( mNetWiFiObj[i] == null ) {
				continue;
			}
			if( mNetWiFiObj[i].IsHost() ) {
				continue;
			}
			// The start notice is sent through each registered client's object, not through the
			// local object.
			mNetWiFiObj[i].SendStart();
		}
	}
	
	// 開始しているかどうか
	public static bool IsStart()
	{
		if( mNetWifiObjMine == null ) {
			return false;
		}
		return mNetWifiObjMine.IsStart();
	}
	
	// 取得
	public static float GetLimitTime()
	{
		if( mNetWifiObjHost == null ) {
			return 0.0f;
		}
		// Time limit values always come from the host's object: 0 and false when no host is
		// registered.
		return mNetWifiObjHost.GetLimitTime();
	}
	
	// 取得
	public static bool IsLimitInfinity()
	{
		if( mNetWifiObjHost == null ) {
			return false;
		}
		return mNetWifiObjHost.IsLimitInfinity();
	}
	
	
	// おじゃまミノ数を送る
	public static void SendPenaltyMino(int targetPlayerID, int lines)
	{
		if( targetPlayerID < 0 || targetPlayerID >= LobbyPlayerMax ) {
			return;
		}
		if( mNetWifiObjMine == null ) {
			return;
		}
		mNetWifiObjMine.SendPenaltyMino(targetPlayerID, lines);
	}
	
	// おじゃまミノ数を取得
	public static int GetPenaltyMino(int playerID)
	{
		if( playerID < 0 || playerID >= LobbyPlayerMax ) {
			return 0;
		}
		
		return mPenaltyMino[playerID];
	}
	
	// おじゃまミノ数を増やす
	public static void AddPenaltyMino(int playerID, int lines)
	{
		if( playerID < 0 || playerID >= LobbyPlayerMax ) {
			return;
		}
		mPenaltyMino[playerID] += lines;
	}
	
	// おじゃまミノ数を減らす
	public static int SubPenaltyMino(int playerID, int lines)
	{
		if( playerID < 0 || playerID >= LobbyPlayerMax ) {
			return 0;
		}
		
		int used = lines - mPenaltyMino[playerID]; // どれだけ使ったかは、手持ち減算すればわかる
		
		mPenaltyMino[playerID] -= lines;
		// The stock is clamped at zero so it never goes negative.
		if( mPenaltyMino[playerID] < 0 ) {
			mPenaltyMino[playerID] = 0;
		}
		
		return used;
	}
	
	// お邪魔ミノ数を全てクリア
	public static void ClearPenaltyMino(int playerID)
	{
		if( playerID < 0 || playerID >= LobbyPlayerMax ) {
			return;
		}
		mPenaltyMino[playerID] = 0;
	}



	
	// 対象プレイヤーのマス目サムネイルを監視可能にする
	public static void SetWatch(int playerID)
	{
		if( mNetWiFiObj[playerID] == null ) {
			return;
		}
		
		// Players without a thumbnail are skipped, and the current watch is kept.
		if( mNetWiFiObj[playerID].isSetMatrixThumb() == false ) {
			return;
		}
		
		// 他の監視をやめる
		ResetWatch();
		
		// 指定を監視状態に
		MatrixThumbnail thumb = mNetWiFiObj[playerID].GetMatrixThumb();
		thumb.SetWatching(true);
	}
	
	// 監視対象を外す
	public static void ResetWatch()
	{
		for( int i = 0; i < LobbyPlayerMax; i++ ) {
			if( mNetWiFiObj[i] != null ) {
				if( mNetWiFiObj[i].isSetMatrixThumb() == false ) {
					continue;
				}
				
				MatrixThumbnail thumb = mNetWiFiObj[i].GetMatrixThumb();
				thumb.SetWatching(false);
			}
		}
	}
	
	// ライン消去を送る
	public static void LineClearForWatch(LineClearInfo info)
	{
		if( mNetWifiObjMine == null ) {
			return;
		}
		
		// A null info sends nothing. Line numbers 3 and 5 are sent as "3,5,".
		if( info != null ) {
			// "ライン番号,"という文字列にして送る
			string	str = string.Empty;
			for( int i = 0; i < info.LineList.Count; i++ ) {
				str += info.LineList[i] + ",";
			}
			mNetWifiObjMine.SendLineClear(str);
		}
	}
	
	// テクニック番号を送る（0:なし=停止）
	public static void TechniqueForWatch(int no)
	{
		if( mNetWifiObjMine == null ) {
			return;
		}
		mNetWifiObjMine.SendTechnique(no);
	}
	
}
