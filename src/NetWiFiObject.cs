/**
 * NetWiFiObject.cs
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;
using TNet;
using DRASANEX.ObnerixCore;

/// <summary>
/// Runs one networked player in a multiplayer match and persists across scene loads. The owning
/// copy reads its own game engine every frame and sends the board, the current piece, drop
/// positions, heartbeats and, on the host, the remaining limit time. The other copies receive these
/// messages and draw them on a small board thumbnail, or hand them to NetWiFiObjectUtil. Every
/// message is an ASCII "type,data" string, XOR-processed with a fixed value, prefixed with the MD5
/// of the processed bytes, and sent through one RFC id. Start must resolve the lobby and the player
/// ID before Update does any work, and Clear resets everything when the object is destroyed.
/// </summary>
public class NetWiFiObject : TNBehaviour
{
	//	ハートビート間隔延長復旧機能の対策
	private const float						HEARTBEAT_LIMIT = 20.0f;

	//	セキュリティ系
	private static MD5CryptoServiceProvider	md5Provider = new MD5CryptoServiceProvider();
	/// <summary>
	/// XOR value handed to PackUtility.cryptXOR in both SendMain and Receive, so both ends must use
	/// the same value.
	/// </summary>
	private const  uint						cryptBaseValue = 0x5C237DE6;

	/// <summary>
	/// Every message type shares this single RFC id, and the real type travels as the first field
	/// of the payload.
	/// </summary>
	public const int						rfc_data = 1;

	/// <summary>
	/// Message codes are written before the first comma of each payload. Receive dispatches on
	/// them, and any code not listed counts as an error, which leaves the heartbeat timer running.
	/// </summary>
	public const int						TYPE_NONE = 0;
	public const int						TYPE_HEARTBEAT = 1;
	public const int						TYPE_READY = 2;
	public const int						TYPE_START = 3;
	public const int						TYPE_LOSE = 4;
	public const int						TYPE_RANK = 5;
	public const int						TYPE_PENALTY_MINO = 6;
	public const int						TYPE_MINODRAW = 7;
	public const int						TYPE_MINODROP = 8;
	public const int						TYPE_LINECLEAR = 9;
	public const int						TYPE_TECHNIQUE = 10;
	public const int						TYPE_INTERVAL = 11;
	public const int						TYPE_LIMITTIME = 12;
	public const int						TYPE_APPPAUSE = 13;
	public const int						TYPE_ANYSTRING = 14;

#region Member
	private	MultiPlayLobby				mMultiPlayLobby;
	/// <summary>
	/// Index of this player in the lobby. It stays -1 until Start resolves it, and index 0 is the
	/// host.
	/// </summary>
	private int							mPlayerID = -1;
	/// <summary>
	/// ownerID seen on the previous frame. The -1 start value lets the first Update pass the
	/// owner-change check.
	/// </summary>
	private int							mFindOwnerChange = -1;
	private	MatrixThumbnail				mMatrixThumb;
	/// <summary>
	/// Countdown to the next full board send. It is set to 2 seconds after each send and forced to
	/// 0 on certain engine state transitions.
	/// </summary>
	private	float						mAllSendTimer = 0.0f;
	private	ObnerixMain					mObnerixMain;
	private	UIAtlas						mObnerixAtlas;
	/// <summary>
	/// Engine state from the previous frame, stored as an int, used to detect transitions in
	/// Update.
	/// </summary>
	private	int							mOldState = -1;
	/// <summary>
	/// Last piece string sent. A MINODRAW message goes out only when the new string differs from
	/// this one.
	/// </summary>
	private	string						mOldTetrimino = string.Empty;
	private	bool						mLose = false;
	private	bool						mReady = false;
	private	bool						mStart = false;
	/// <summary>
	/// mSyncLimitTime is what GetLimitTime reports and is overwritten by received LIMITTIME
	/// messages. mHostLimitTime is the host's own countdown, which it sends out.
	/// </summary>
	private	float						mSyncLimitTime = 0;
	private	float						mHostLimitTime = 0;
	/// <summary>
	/// Resend interval for LIMITTIME. It only counts down after the countdown has started, so until
	/// then at most one send happens.
	/// </summary>
	private	float						mSyncSendTimer = 0;
	private	bool						mLimitInfinity = false;
	/// <summary>
	/// Set when the host's engine moves from ready to falling. No limit-time countdown runs before
	/// this.
	/// </summary>
	private	bool						mLimitDownStart = false;
	/// <summary>
	/// mHeartBeatTimer paces the owner's outgoing heartbeats. mHeartBeatLimitTimer measures how
	/// long a remote copy has gone without a recognized message.
	/// </summary>
	private	float						mHeartBeatTimer = 0.0f;
	private float						mHeartBeatLimitTimer = 0.0f;

	public MultiPlayLobby GetMultiPlayLobby()
	{
		return mMultiPlayLobby;
	}

	public int GetPlayerID()
	{
		return mPlayerID;
	}

	public bool IsHost()
	{
		// False while mPlayerID is still -1.
		return (mPlayerID == 0);
	}

	public bool IsLose()
	{
		return mLose;
	}

	public bool IsReady()
	{
		return mReady;
	}

	public bool IsStart()
	{
		return mStart;
	}

	public float GetLimitTime()
	{
		return mSyncLimitTime;
	}

	public bool IsLimitInfinity()
	{
		return mLimitInfinity;
	}
#endregion

#region MonoBehaviour
	private void Awake()
	{
		// Keeps the object alive across scene loads, so its state is reset through Clear rather
		// than by reloading.
		DontDestroyOnLoad(this);
	}

	private void Start()
	{
		name = "NetWiFiObject";

		//	ロビー取得
		mMultiPlayLobby = GameObject.Find("MPLobby").GetComponent<MultiPlayLobby>();
		if (mMultiPlayLobby == null)
		{
			return;
		}

		//	PlayerID取得
		MultiPlayLobby.LobbyPlayerData	host = mMultiPlayLobby.GetHostPlayerData();
		mOldTetrimino = string.Empty;

		if (host != null)
		{
			// The owner takes its own ID from the lobby. Remote copies look for tno.ownerID in the
			// host's unique_id list, and if no entry matches, mPlayerID stays -1.
			if (tno.isMine)
			{
				mPlayerID = mMultiPlayLobby.GetMyPlayerID();
			}
			else
			{
				for (int i=0; i < mMultiPlayLobby.GetPlayerCount(); i++)
				{
					if (tno.ownerID == host.unique_id[i])
					{
						mPlayerID = i;
						break;
					}
				}
			}

			// Only the host stores a limit time. A negative value means no limit, so the host
			// never sends LIMITTIME and never counts down. Non-hosts hold 0 until a LIMITTIME
			// message arrives.
			if (IsHost())
			{
				// 制限時間設定
				mSyncLimitTime = mHostLimitTime = host.limitTime;
				// ホストのみ制限時間無限判定
				if (host.limitTime < 0)
				{
					mLimitInfinity = true;
				}
			}
		}

		// Registers this object under mPlayerID, which is -1 if the lookup above found no match.
		NetWiFiObjectUtil.SetNetWiFiObject(GetComponent<NetWiFiObject>(), mPlayerID);
	}

	/// <summary>
	/// Unregisters the object, deletes its thumbnail and returns the per-match fields to their
	/// start values. OnDestroy calls it, and it is public so it can be called directly.
	/// </summary>
	public void Clear()
	{
		NetWiFiObjectUtil.ClearNetWifiObject(GetComponent<NetWiFiObject>());
    	if (mMatrixThumb != null)
    	{
    		mMatrixThumb.DeleteMatrixThumbnail();
			mMatrixThumb = null;
    	}

		mOldTetrimino = string.Empty;
		mAllSendTimer = 0.0f;
		mSyncSendTimer = 0;
		mLimitInfinity = false;
		mLimitDownStart = false;
		mObnerixMain = null;
		mObnerixAtlas = null;
		mMultiPlayLobby = null;
		mFindOwnerChange = -1;
		mPlayerID = -1;
		mLose = false;
		mReady = false;
		mStart = false;
		mHeartBeatTimer = 0;
		mHeartBeatLimitTimer = 0;
	}
	
	private void OnDestroy()
	{
		Clear();
	}

	public bool isSetMatrixThumb()
	{
		return (mMatrixThumb != null);
	}

	public MatrixThumbnail GetMatrixThumb()
	{
		return mMatrixThumb;
	}

	private void Update()
	{
		// Each of these three exits sets the find error and destroys this network object: the
		// connection was lost, ownership moved to the host, or the lobby is gone.
		if (!TNManager.isConnected)
		{
			NetWiFiObjectUtil.SetFindError(true);
			tno.DestroySelf();
			return;
		}

		// Fires when ownership changes onto the host after the first frame. For example, if the
		// owner was 5 last frame and is now hostID 1, the object is destroyed.
		if (tno.ownerID == TNManager.hostID &&
			tno.ownerID != mFindOwnerChange &&
			mFindOwnerChange != -1)
		{
			NetWiFiObjectUtil.SetFindError(true);
			tno.DestroySelf();
			return;
		}
		if (mMultiPlayLobby == null)
		{
			NetWiFiObjectUtil.SetFindError(true);
			tno.DestroySelf();
			return;
		}

		mFindOwnerChange = tno.ownerID;

		// The engine and the atlas are looked up again each frame until both exist. Until then
		// nothing below runs, including the mOldState update.
		if (mObnerixMain == null)
		{
			mObnerixMain = ObnerixMainAccessor.Main;
		}

		if (mObnerixMain == null)
		{
			return;
		}

		if (mObnerixAtlas == null)
		{
			mObnerixAtlas = Singleton<ResourceManager>.GetInstance().LoadAtlas("quest_pazzle");
		}

		if (mObnerixAtlas == null)
		{
			return;
		}

		if (!tno.isMine)
		{
			if (mMatrixThumb == null)
			{
				// Counts the objects named like this one (all of them are renamed in Start) that
				// already have a thumbnail. This object has none yet, so it is not counted, and at
				// most two thumbnails are ever created.
				int cnt = 0;
				GameObject[]	objs = (FindObjectsOfType(typeof(GameObject)) as GameObject[]);
				foreach (GameObject obj in objs)
				{
					if (obj.name == name)
					{
						NetWiFiObject	nwo = obj.GetComponent<NetWiFiObject>();
						if (nwo.isSetMatrixThumb())
						{
							cnt++;
						}
					}
				}

				if (cnt < 2)
				{
					// Picks the lower slot (y -404) instead of the upper one (y -148). With 3 or
					// more players and local ID 0, remote 1 goes on top and remote 2 below. With
					// local ID 2, remote 0 goes on top and remote 1 below.
					bool	isReverse = false;
					if (mMultiPlayLobby.GetPlayerCount()>2)
					{
						if (mPlayerID==2||
						    (mPlayerID==1&&mMultiPlayLobby.GetMyPlayerID()==2))
						{
							isReverse=true;
						}
					}

					mMatrixThumb = new MatrixThumbnail();
					mMatrixThumb.InitMatrixThumbnail(mObnerixAtlas, mObnerixMain,mPlayerID);
					
					mMatrixThumb.SetPosition(-252, !isReverse?-148:-404);
					mMatrixThumb.SetActive(true);
				}
			}
			else
			{
				// Once the thumbnail exists, the lose flag is passed to it a single time.
				if (mLose)
				{
					if (!mMatrixThumb.IsLose())
					{
						mMatrixThumb.SetLose(true);
					}
				}

				// Counts up every frame and is reset to 0 by Receive on any recognized message. At
				// 20 seconds or more it sets the find error on every frame until a message arrives
				// again, but it does not destroy the object.
				if (mHeartBeatLimitTimer >= HEARTBEAT_LIMIT)
				{
					// もう、操作は相手に送ることは出来ません
					// 中断のフックを作ります
					NetWiFiObjectUtil.SetFindError(true);
				}
				mHeartBeatLimitTimer += Time.deltaTime;
			}
		}
		else
		{
			// ホストの時間停止対策のハートビート
			if (mHeartBeatTimer <= 0.0f)
			{
				Send(TYPE_HEARTBEAT, string.Empty, true);
				mHeartBeatTimer = 1.0f;
			}
			mHeartBeatTimer -= Time.deltaTime;

			// ロビーの状態取得
			MultiPlayLobby.LobbyPlayerData	host = mMultiPlayLobby.GetHostPlayerData();
			if (host != null)
			{
				// All board traffic below needs lobby state 2 or higher and a started battle.
				if (host.state >= 2)
				{
					if (NetWiFiObjectUtil.isBattleStart())
					{
						// Forces an immediate full board send when the engine stays in iterate,
						// stays in gravitation, or leaves lock.
						if ((mOldState == (int)ObnerixCore.State.stateIterate &&
							mObnerixMain.getEngineState() == ObnerixCore.State.stateIterate) ||
							(mOldState == (int)ObnerixCore.State.stateGravitation &&
							mObnerixMain.getEngineState() == ObnerixCore.State.stateGravitation) ||
							(mOldState == (int)ObnerixCore.State.stateLock &&
							mObnerixMain.getEngineState() != ObnerixCore.State.stateLock))
						{
							mAllSendTimer = 0.0f;
							Debug.Log("---- send all mino ----");
						}

						if (mAllSendTimer <= 0.0f)
						{
							if (!mLose)
							{
								// The board is serialized rows first, then columns, one character
								// per cell: '.' for an empty cell or a negative color, otherwise
								// '0' plus the color. For example, color 3 becomes '3'. The string
								// length is Rows×Columns, and the timer is reset even after a
								// loss, when nothing is sent.
								string str = string.Empty;
								Matrix	matrix = mObnerixMain.Engine.GetMatrix();
								for (int i=0; i < mObnerixMain.Rows; i++)
								{
									for (int j=0; j < mObnerixMain.Columns; j++)
									{
										Mino	mino = matrix.GetAt(j,i);
										if (mino != null)
										{
											if ((int)mino.GetColor() < 0)
											{
												str+='.';
											}
											else
											{
												str+=((char)((int)mino.GetColor()+'0')).ToString();
											}
										}
										else
										{
											str+='.';
										}
									}
								}
								
								SendQuickly(TYPE_INTERVAL, str);
							}

							mAllSendTimer = 2.0f;
						}

						TetriminoManager	tminoManager;
						tminoManager = mObnerixMain.Engine.GetTetriminoManager();
						if (tminoManager != null)
						{
							Tetrimino	tetrimino;
							tetrimino = tminoManager.GetCurrentTetrimino(false);
							// Format is "type,c0,r0,...,c3,r3," with a trailing comma. For
							// example, a piece of type 2 could produce "2,4,0,5,0,4,1,5,1,". When
							// there is no current piece the string is empty, and that empty string
							// is also sent once when it changes.
							string	strTetrimino=string.Empty;
							if (tetrimino!=null)
							{
								// ブロックの種類
								int type = (int)tetrimino.GetColor();
								strTetrimino = type.ToString()+",";

								// マス座標を設定する
								for ( int i = 0 ; i < 4; i++ )
								{
									strTetrimino += tetrimino.GetMinoCol( ( Tetrimino.MinoID )i ).ToString() + ",";
									strTetrimino += tetrimino.GetMinoRow( ( Tetrimino.MinoID )i ).ToString() + ",";
								}
							}

							if (strTetrimino != mOldTetrimino)
							{
								SendQuickly(TYPE_MINODRAW, strTetrimino);
								Debug.Log("send Minodraw : "+strTetrimino);
								mOldTetrimino = strTetrimino;
							}

						}

						// Sent on every frame while iterate continues, and once on the change from
						// iterate to lock. Each positive cell of the 4x4 table for the block type
						// and rotation adds "x+j,y+i,". For example, x=3, y=10 and cell i=1, j=2
						// add "5,11,".
						if ((mOldState == (int)ObnerixCore.State.stateIterate &&
							mObnerixMain.getEngineState() == ObnerixCore.State.stateIterate) ||
							(mOldState == (int)ObnerixCore.State.stateIterate &&
							mObnerixMain.getEngineState() == ObnerixCore.State.stateLock))
						{
							ObnerixBase.DropData	dropdata;
							dropdata = mObnerixMain.CurrentDropData;
							string	strDrop=string.Empty;
							if (dropdata != null)
							{
								int [,,]	blockdatagen;
								blockdatagen = mObnerixMain.BlockDataGen[dropdata.type];
								
								// マス座標を設定する
								for ( int i = 0 ; i < 4; i++ )
								{
									for ( int j = 0 ; j < 4; j++ )
									{
										int	mino;
										mino = blockdatagen[dropdata.rot,i,j];
										if (mino <= 0)
										{
											continue;
										}

										strDrop += (dropdata.x+j).ToString() + ",";
										strDrop += (dropdata.y+i).ToString() + ",";
									}
								}
								
								SendQuickly(TYPE_MINODROP, strDrop);
								Debug.Log("send Minodrop : "+strDrop);
							}

						}

						// The host sends to All, itself included, every 0.5 seconds once the
						// countdown is running. The float becomes text through string
						// concatenation.
						if (IsHost() && mSyncSendTimer <= 0.0f)
						{
							if (!mLimitInfinity)
							{
								SendQuickly(TYPE_LIMITTIME, string.Empty+mHostLimitTime, true);
								mSyncSendTimer = 0.5f;
							}
						}
					}
				}
			}
		}

		// Runs on every path that gets this far, remote copies included.
		mAllSendTimer-=Time.deltaTime;

		// Checks IsHost(), which is also true on a remote copy whose mPlayerID is 0. The
		// ready-to-falling transition starts the countdown, and both limit values then fall
		// together.
		if (IsHost())
		{
			if (mOldState == (int)ObnerixCore.State.stateReady &&
				mObnerixMain.getEngineState() == ObnerixCore.State.stateFalling)
			{
				mLimitDownStart = true;
			}

			if (!mLimitInfinity && mLimitDownStart)
			{
				mSyncSendTimer -= Time.deltaTime;
				mSyncLimitTime -= Time.deltaTime;
				mHostLimitTime -= Time.deltaTime;
			}
		}

		// Stored last, so next frame's transition checks compare against this frame's state.
		mOldState = (int)mObnerixMain.getEngineState();
	}
#endregion

#region Send
	public void SendLose()
	{
		// Setting mLose first stops Update from sending further full boards.
		mLose = true;
		Debug.Log("send Lose");
		Send(TYPE_LOSE, string.Empty);
	}

	public void SendRank(string ranks)
	{
		Debug.Log("send Rank : "+ranks);
		Send(TYPE_RANK, ranks);
	}

	public void SendReady()
	{
		Debug.Log("send Ready");
		Send(TYPE_READY, string.Empty);
	}

	public void SendStart()
	{
		Debug.Log("send Start");
		Send(TYPE_START, string.Empty);
	}

	public void SendPenaltyMino(int targetPlayerID, int lines)
	{
		Debug.Log("send PenaltyMino : "+targetPlayerID+","+lines);
		Send(TYPE_PENALTY_MINO, string.Empty+targetPlayerID+","+lines);
	}

	public void SendLineClear(string lineclear)
	{
		Debug.Log("send LineClear : "+lineclear);
		SendQuickly(TYPE_LINECLEAR, string.Empty+lineclear);
	}

	public void SendTechnique(int no)
	{
		Debug.Log("send Technique : "+no);
		SendQuickly(TYPE_TECHNIQUE, string.Empty+no);
	}

	public void SendAppPause()
	{
		Debug.Log("send AppPause");
		Send(TYPE_APPPAUSE, string.Empty);
	}

	public void SendAnyString(string str)
	{
		Debug.Log("send AnyString : "+str);
		Send(TYPE_ANYSTRING,string.Empty+str);
	}

	public void Send(int type, string data, bool all = false)
	{
		// With all=false the message targets Others. With all=true it targets All, so the sender
		// also receives it.
		SendMain(type, data, false, all);
	}

	public void SendQuickly(int type, string data, bool all = false)
	{
		SendMain(type, data, true, all);
	}

	private void SendMain(int type, string data, bool quick, bool all = false)
	{
		// Packet layout is [MD5 of the XOR-processed bytes][XOR-processed ASCII "type,data"]. This
		// lets the receiver check the hash before undoing the XOR. Encoding.ASCII turns non-ASCII
		// characters into '?'.
		string	str = string.Empty + type + "," + data;

		byte[]	plain_data = Encoding.ASCII.GetBytes(str);
		int		plain_data_length = plain_data.Length;

		PackUtility.cryptXOR(plain_data, 0, plain_data_length, cryptBaseValue);

		byte[]	hash = md5Provider.ComputeHash(plain_data);

		byte[]	buf = new byte[hash.Length + plain_data.Length];
		Buffer.BlockCopy(hash, 0, buf, 0, hash.Length);
		Buffer.BlockCopy(plain_data, 0, buf, hash.Length, plain_data.Length);

		if (quick)
		{
			tno.SendQuickly((byte)rfc_data, all ? Target.All : Target.Others, buf);
		}
		else
		{
			tno.Send((byte)rfc_data, all ? Target.All : Target.Others, buf);
		}

		buf = null;
		hash = null;
		plain_data = null;
	}

	// Match Info
	// TYPE,DATA
	[RFC(rfc_data)]
	private void Receive(byte[] data)
	{
		// For MD5 this is 16 bytes, and everything after them is the payload.
		int hash_length = md5Provider.HashSize / 8;
		int plain_data_length = data.Length - hash_length;

		byte[]	hash = new byte[hash_length];
		if (hash == null)	return;

		byte[]	plain_data = new byte[plain_data_length];
		if (plain_data == null)	return;
	
		Buffer.BlockCopy(data, 0, hash, 0, hash_length);
		Buffer.BlockCopy(data, hash_length, plain_data, 0, plain_data_length);

		byte[]	hash_calc = md5Provider.ComputeHash(plain_data);

		// A mismatched byte drops the message without resetting the heartbeat timer.
		for (int i=0; i < hash_length; i++)
		{
			if (hash[i] != hash_calc[i])
			{
				Debug.Log("Hash Different");
				return;
			}
		}

		PackUtility.cryptXOR(plain_data, 0, plain_data.Length, cryptBaseValue);
		string	str = Encoding.ASCII.GetString(plain_data);

		hash_calc = null;
		plain_data = null;
		hash = null;

		// Only the first comma splits the message, so the data may itself contain commas. For
		// example, "9,1,2" gives type 9 and data "1,2".
		int	idx = str.IndexOf(",");
		if (idx < 0) return;

		string	str_type = str.Substring(0, idx);
		string	str_data = str.Substring(idx + 1);

		int		type = 0;
		try
		{
			type = int.Parse(str_type);
		}
		catch (Exception e)
		{
			return;
		}

		// Only an unknown type sets this flag. The early returns on parse failures also skip the
		// heartbeat reset, while a received heartbeat resets it.
		bool	flag_error = false;
		switch (type)
		{
			case TYPE_HEARTBEAT:
				break;

			case TYPE_READY:
				ReceiveReady();
				break;

			case TYPE_START:
				ReceiveStart();
				break;
				
			case TYPE_LOSE:
				ReceiveLose();
				break;

			case TYPE_RANK:
				ReceiveRank(str_data);
				break;

			case TYPE_PENALTY_MINO:
				ReceivePenaltyMino(str_data);
				break;
				
			case TYPE_MINODRAW:
				ReceiveMinoDraw(str_data);
				break;

			case TYPE_MINODROP:
				ReceiveMinoDrop(str_data);
				break;
				
			case TYPE_LINECLEAR:
				ReceiveLineClear(str_data);
				break;

			case TYPE_TECHNIQUE:
				int	technique=0;
				try
				{
					technique = int.Parse(str_data);
				}
				catch (Exception e)
				{
					return;
				}
				ReceiveTechnique(technique);
				break;
				
			case TYPE_INTERVAL:
				ReceiveInterval(str_data);
				break;

			case TYPE_LIMITTIME:
				float limittime = 0.0f;
				try
				{
					limittime = float.Parse(str_data);
				}
				catch (Exception e)
				{
					return;
				}
				ReceiveLimitTime(limittime);
				break;
				
			case TYPE_APPPAUSE:
				ReceiveAppPause();
				break;
				
			case TYPE_ANYSTRING:
				ReceiveAnyString(str_data);
				break;
				
			default:
				flag_error = true;
				break;
		}

		if (!flag_error)
		{
			mHeartBeatLimitTimer = 0.0f;
		}
	}
#endregion

#region Receive
	private void ReceiveReady()
	{
		Debug.Log("receive Ready");
		mReady = true;
	}

	private void ReceiveStart()
	{
		Debug.Log("receive Start");
		mStart = true;
	}

	private void ReceiveLose()
	{
		Debug.Log("receive Lose :"+GetPlayerID());
		mLose = true;
		NetWiFiObjectUtil.SetNetWiFiObjectLoser(GetComponent<NetWiFiObject>());
	}

	private void ReceiveRank(string ranks)
	{
		Debug.Log("receive Rank : "+ranks);

		// Only remote copies apply ranks.
		if (tno.isMine)
		{
			return;
		}

		string[]	strRanks = ranks.Split(',');
		int			rank = 0;
		// Parses up to LobbyPlayerMax entries and stops at the first entry that is missing or not
		// a number. For example, "1,3,2" with a maximum of 4 sets ranks for players 0 to 2, and
		// the fourth lookup throws and ends the loop.
		for (int i=0; i < mMultiPlayLobby.LobbyPlayerMax; i ++)
		{
			try
			{
				rank = int.Parse(strRanks[i]);
			}
			catch (Exception e)
			{
				break;
			}

			NetWiFiObjectUtil.SetRank(i,rank);
		}
	}

	private void ReceivePenaltyMino(string all)
	{
		if (mObnerixMain == null)
		{
			return;
		}

		if (mMatrixThumb == null)
		{
			return;
		}
		
		if (tno.isMine)
		{
			return;
		}
		
		int		idx = all.IndexOf(',');
		// Rejects payloads with no comma or with a comma at the very start.
		if (idx <= 0)
		{
			return;
		}

		string[] strDatas = all.Split(',');
		int		targetID = -1;
		int		lines = 0;
		try
		{
			targetID = int.Parse(strDatas[0]);
		}
		catch (Exception e)
		{
			return;
		}
		
		try
		{
			lines = int.Parse(strDatas[1]);
		}
		catch (Exception e)
		{
			return;
		}

		if (targetID < 0)
		{
			return;
		}
		
		// The penalty applies only when it targets the local player, and it is credited to this
		// object's player as the source. For example, payload "1,2" arriving on player 0's copy
		// while the local ID is 1 calls AddPenaltyMino(0,2).
		if (targetID != mMultiPlayLobby.GetMyPlayerID())
		{
			return;
		}
		
		Debug.Log("receive PenaltyMino (from):"+GetPlayerID()+" (target):"+targetID+"/"+lines);
		NetWiFiObjectUtil.AddPenaltyMino(GetPlayerID(), lines);
	}

	private void ReceiveMinoDraw(string minodraw)
	{
		if (mObnerixMain == null)
		{
			return;
		}
		
		// Drawing messages that arrive before this copy has created its thumbnail are dropped.
		if (mMatrixThumb == null)
		{
			return;
		}
		
		Debug.Log("receive Minodraw : "+minodraw);
		mMatrixThumb.SetTetriminoDraw(minodraw);

		mMatrixThumb.DrawMatrix();
		mMatrixThumb.DrawTetrimino();
	}
	
	private void ReceiveMinoDrop(string minodrop)
	{
		if (mObnerixMain == null)
		{
			return;
		}
		
		if (mMatrixThumb == null)
		{
			return;
		}

		Debug.Log("receive Minodrop : "+minodrop);
		mMatrixThumb.DrawTetriminoDrop(minodrop);
	}

	private void ReceiveLineClear(string lineclear)
	{
		if (mObnerixMain == null)
		{
			return;
		}
		
		if (mMatrixThumb == null)
		{
			return;
		}
		
		Debug.Log("receive LineClear : "+lineclear);
		mMatrixThumb.DrawLineClear(lineclear);
	}

	private void ReceiveTechnique(int no)
	{
		if (mObnerixMain == null)
		{
			return;
		}
		
		if (mMatrixThumb == null)
		{
			return;
		}
		
		Debug.Log("receive Technique : "+no);
		mMatrixThumb.DrawTechnique(no);
	}
	
	private void ReceiveInterval(string all)
	{
		if (mObnerixMain == null)
		{
			return;
		}
		
		if (mMatrixThumb == null)
		{
			return;
		}
		
		// Full boards are ignored once this player has lost.
		if (mLose)
		{
			return;
		}

		mMatrixThumb.SetMatrixDraw(all);
		
		mMatrixThumb.DrawMatrix();
		mMatrixThumb.DrawTetrimino();
	}
	
	private void ReceiveLimitTime(float limittime)
	{
		// On host-side copies this also receives the host's own LIMITTIME sends, because they
		// target All.
		mSyncLimitTime = limittime;
	}

	private void ReceiveAppPause()
	{
		Debug.Log("receive AppPause");
		// Passes the other player's pause to the shared utility state.
		NetWiFiObjectUtil.SetAppPauseOther(true);
	}

	private void ReceiveAnyString(string str)
	{
		NetWiFiObjectUtil.SetAnyString(str);
	}
#endregion
}
