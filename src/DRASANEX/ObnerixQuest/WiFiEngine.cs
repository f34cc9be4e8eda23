/*
 * Runs one player's board in a networked battle, or in a solo practice mode, on top of the base
 * quest state machine. When Eliminate clears lines, SendClearLine turns the clear into an attack
 * count through GetAttackLine. It cancels that count against garbage pending from the current
 * target, or from every opponent on an all clear, and forwards what is left. Falling polls each
 * opponent's pending count into penaltyMinoList and picks the target. Completion, once per
 * placement, inserts pending garbage rows or scheduled practice rows through CreatePenaltyMino.
 * attackTarget is an index into penaltyMinoList, not a player ID.
 */
using UnityEngine;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;

namespace DRASANEX.ObnerixQuest{
	public class WiFiEngine : QuestEngine{
		/// <summary>
		/// One entry per opponent: playerId is the lobby ID and penaltyMinoNum is the garbage that
		/// player has pending against this board, as last read from the network or left after
		/// offsetting.
		/// </summary>
		public class PenaltyData{
			public PenaltyData( int id ){ playerId = id; }
			public PenaltyData( int id, int num ){ playerId = id; penaltyMinoNum = num; }
			public int playerId = -1;
			public int penaltyMinoNum;
		}
		/// <summary>
		/// Added to the cleared-line count so a T-spin lands on the matching LineClearType value;
		/// for example a T-spin double gives 2 + 4 = 6, which is typeTspinDouble.
		/// </summary>
		private const int TYPE_TSPIN = 4;
		/// <summary>
		/// Attack sizes chosen by GetAttackLine; a plain single sends 0, so SendClearLine returns
		/// early for it and does not retarget.
		/// </summary>
		private const int PENALTY_SINGLE = 0;
		private const int PENALTY_DOUBLE = 1;
		private const int PENALTY_TRIPLE = 2;
		private const int PENALTY_OBNERIX = 4;
		private const int PENALTY_TSPIN_SINGLE = 2;
		private const int PENALTY_TSPIN_DOUBLE = 4;
		private const int PENALTY_TSPIN_TRIPLE = 6;
		private const int PENALTY_B2B_TSPIN_SINGLE = 3;
		private const int PENALTY_B2B_TSPIN_DOUBLE = 5;
		private const int PENALTY_B2B_TSPIN_TRIPLE = 7;
		private const int PENALTY_B2B_OBNERIX = 5;
		private const int PENALTY_ALL_CLEAR = 6;
		/// <summary>
		/// Exclusive upper bound of the random roll in GetBlankColumn that is compared against the
		/// handicap.
		/// </summary>
		private const int MAX_HANDICAP = 4;//最大ハンデ数
		/// <summary>
		/// From this drop count on, practice garbage stops following the PRACTICE_MINO schedule and
		/// adds PRACTICE_MINO_MAX_MINO rows every PRACTICE_MINO_MAX_INTERVAL drops.
		/// </summary>
		private const int PRACTICE_MINO_MAX_DROP = 160;//練習用おじゃま消滅回数
		private const int PRACTICE_MINO_MAX_INTERVAL = 10;//練習用おじゃま当インターバル回数
		private const int PRACTICE_MINO_MAX_MINO = 4;//練習用ランダムおじゃま連続数
        /// <summary>
        /// Line count, plus TYPE_TSPIN for a T-spin, indexes the plain and T-spin members directly;
        /// the B2B and all-clear members are reached only by the remaps in GetAttackLine.
        /// </summary>
        public enum LineClearType{
            typeNone = 0,
            typeSingle,
            typeDouble,
            typeTriple,
            typeObnerix,
            typeTspinSingle,
            typeTspinDouble,
            typeTspinTriple,
            typeTspinObnerix,
            typeB2BTspinSingle,
            typeB2BTspinDouble,
            typeB2BTspinTriple,
            typeB2BObnerix,
            typeAllClear,
            typeCount,
            typeInvalid = -1
        }
        private MultiPlayLobby multiLobby = null;
        /// <summary>
        /// Indexed by handicap in GetBlankColumn; a handicap of 5 or more never reads the table and
        /// keeps the previous hole column.
        /// </summary>
        private readonly int[] NO_MATCH_LINE = { 1000, 1000, 4, 3, 1 };//ハンデ別欠片数表示（1000は無し、ハンデが上がるほど入る欠片の数が減る）
        /// <summary>
        /// Rows must stay sorted by drop count, because SetPracticeMino stops scanning at the first
        /// entry larger than the current count.
        /// </summary>
        private readonly int[,] PRACTICE_MINO = { { 50, 1 }, { 80, 1 }, { 100, 1 }, { 110, 2 }, { 120, 2 }, { 130, 2 }, { 140, 3 }, { 150, 3 } };  //練習用おじゃま投入数（落下回数, おじゃまブロック数）
        /// <summary>
        /// Thresholds on timeUpDropCount; the number of entries already reached, 1 to 4, is how
        /// many rows each drop after time up adds.
        /// </summary>
        private readonly int[] TIME_UP_PENALTY = { 1, 11, 21, 31 };//TIMEUP時投入数（落下回数に応じておじゃまブロック数が増える）
		private bool isB2B = false;
		/// <summary>
		/// Raw code of the last attack, stored before the B2B remap; it changes only when
		/// GetAttackLine runs, so placements that clear nothing leave the chain as it is.
		/// </summary>
		private int preTypeCode = 0;//前回消していたタイミングのライン数
		/// <summary>
		/// With an empty list this stays 0, which makes SendClearLine and CheckTarget return at
		/// once because 0 &gt;= Count.
		/// </summary>
		private int attackTarget = 0;//現在の攻撃対象
		private int totalDropCount = 0;//合計落下回数
		private int timeUpDropCount = 0;//TIMEUP後の落下回数
		/// <summary>
		/// Filled in lobby ID order, skipping this player, so a list index equals the player ID
		/// only below this player's own ID.
		/// </summary>
		private List<PenaltyData> penaltyMinoList = new List<PenaltyData>();//おじゃまミノ数リスト
		
		//--------------------------------------------
		/*コンストラクタ*/
		//--------------------------------------------
		public WiFiEngine():base(){
			penaltyMinoList.Clear();
			//ロビーオブジェクト取得
			GameObject obj = GameObject.Find( "MPLobby" );
			if( obj != null ){
				multiLobby = obj.GetComponent<MultiPlayLobby>();
			}
			//対戦相手データ取得
			if( multiLobby != null ){
				for( int i = 0;i < multiLobby.GetPlayerCount();i++ ){
					if( i == multiLobby.GetMyPlayerID() ){
						continue;
					}
					penaltyMinoList.Add( new PenaltyData( i ) );
				}
				if( penaltyMinoList.Count > 0 ){
					// InitTarget reads penaltyMinoList.Count, so it must run after the list is
					// built.
					InitTarget();
				}
			}
			//変数格納
			isB2B = false;
			preTypeCode = 0;
			totalDropCount = 0;
			timeUpDropCount = 0;
		}
		
		/*----------------------------------
		 * Engine初期化
		 * 引数	param	使用メディアインデックス	
		 --------------------------------*/
		protected override void Initialize( int param ){
			// Announces the target set in the constructor once base setup is done, so the display
			// matches attackTarget.
			base.Initialize( param );
			//対象切り替え
			ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eIdWiFiDisplayAttackTarget, attackTarget );
		}
		
		/*----------------------------------
		 * ミノ落下
		 * 引数	totalTimeMs		制御開始からの経過時間(ms)
		 		deltaTimeMs		制御開始からのフレーム差分時間(ms)
		 --------------------------------*/
		//落下制御
		protected override ObnerixCore.ObnerixCore.State Falling(int totalTimeMs, int deltaTimeMs){
			// CheckTarget runs before UpdatePenaltyMino, so the target is chosen from the counts
			// stored by the previous call.
			ObnerixCore.ObnerixCore.State nextState = base.Falling( totalTimeMs, deltaTimeMs );
			//攻撃対象設定
			CheckTarget();
			//おじゃま数更新
			UpdatePenaltyMino();
			return nextState;
		}
		
		//消去判定
		protected override ObnerixCore.ObnerixCore.State Eliminate(int totalTimeMs, int deltaTimeMs){
			//現在ステートを取得
			if( mPrevGameState != ObnerixCore.ObnerixCore.State.stateEliminate ){
				// The state guard sends the enter notice only on the first call after entering
				// this state.
				SendMessage( ObnerixCoreMessage.Id.eIdEnterEliminate, mPrevGameState );
				mPrevGameState = ObnerixCore.ObnerixCore.State.stateEliminate;
			}
			//消去情報クラスの作成
			LineClearInfo lineClearInfo = new LineClearInfo();
			int lines = 0;
			//消す行が存在する場合
			if( (lines = QuestMatrixUtils.ClearLineDetect( mMatrix, ref lineClearInfo ) ) > 0 ){
				lineClearInfo.CurrentType = mLastTetriminoType;
				lineClearInfo.CurrentColor = mLastTetriminoColor;
				lineClearInfo.CurrentState = this.GetState();
				//WiFi情報送信
				NetWiFiObjectUtil.LineClearForWatch( lineClearInfo );
				//ライン消去
				mMatrix.ClearLines( lineClearInfo );
				//ライン消去完了通知
				SendMessage( ObnerixCoreMessage.Id.eIdLineCleared, lineClearInfo );
				//全消し判定
				if(mMatrix.IsAllCleared()){
					SendMessage(ObnerixCoreMessage.Id.eIdIsAllCleared, null);
				}
			}
			//ライン消去数を保存
			mLineClearCount = lines;
			//キャスト欠片のフリーフォールが適用されたフラグをクリアする
			mGravity.ResetMinosMarkedForFreeFallingFlag();
			//消去実行通知
			SendMessage( ObnerixCoreMessage.Id.eIdEliminateStateDone, null );
			//次のステート
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.stateCompletion;
			//ライン消去が発生した場合
			if( mLineClearCount > 0 ){
				//ライン消去情報送信
				this.SendClearLine();
				// SendClearLine above runs after ClearLines, so its all-clear checks see the board
				// without the cleared rows.
				nextState = ObnerixCore.ObnerixCore.State.stateGravitation;
			}
			mScoreSystem.OnEliminationDone( true );
			return nextState;
		}
		
		//ミノ設置・生成
		protected override ObnerixCore.ObnerixCore.State Completion(int totalTimeMs, int deltaTimeMs){
			// The guard counts the drop and inserts garbage once per placement, even if Completion
			// is called again before the state changes.
			if( mPrevGameState != ObnerixCore.ObnerixCore.State.stateCompletion ){
				totalDropCount++;//落下回数をカウント
				// Counts only drops after time up; SetPenaltyMino reads it after this increment,
				// so the first such drop sees 1.
				if( mMain.IsTimeUp ) timeUpDropCount++;
				//おじゃまブロック生成
                if( !NetWiFiObjectUtil.GetSoloMode() ) {
                    SetPenaltyMino();
                } else {
                    SetPracticeMino();
                }
				mPrevGameState = ObnerixCore.ObnerixCore.State.stateCompletion;
			}
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.stateCompletion;
			nextState = ReturnGenerateState();
			return nextState;
		}
		
		//落下処理
		/*------------------------------------------------------
		return:次の状態
		------------------------------------------------------*/
		protected override ObnerixCore.ObnerixCore.State Gravitation(int totalTimeMs, int deltaTimeMs){
			ObnerixCore.ObnerixCore.State next = base.Gravitation( totalTimeMs, deltaTimeMs );
			if( next == ObnerixCore.ObnerixCore.State.stateFalling ){
				// When gravity hands control back to falling, the move timer is set to the lock
				// time for the current level from Rules.GetLockTime.
				mMSSinceLastMove = ObnerixCore.Rules.GetLockTime(ScoreSystem.GetLevel());
			}
			return next;
		}

		//TOPOUTチュートリアル判定
		protected override bool CheckTopOutTutorial(){
			// Always returns true, whatever the board holds.
			return true;
		}
		
		/*----------------------------------------------
		 * ネットワーク対戦おじゃまミノ数更新
		 --------------------------------------------*/
		//おじゃまミノ数更新
		private void UpdatePenaltyMino(){
			// In solo mode, or without a lobby, there are no opponents to poll.
			if( multiLobby == null || NetWiFiObjectUtil.GetSoloMode() ) return;
			for( int i = 0;i < multiLobby.GetPlayerCount();i++ ){
				if( i == multiLobby.GetMyPlayerID() ) continue;
				int penaltyMino = NetWiFiObjectUtil.GetPenaltyMino( i );//おじゃまミノ数取得
				PenaltyData data = penaltyMinoList.Find( p => p.playerId == i );//リストから該当ユーザデータ取得
				//おじゃまミノ数が更新されていたら
				if(data != null && data.penaltyMinoNum != penaltyMino ){
					//更新通知を表示
					data.penaltyMinoNum = penaltyMino;
					// A notice goes out only when the network count differs from the stored one.
					ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eIdWiFiPenaltyMinoNoticeUpdate, data );
				}
			}
		}
		//おじゃま登場
		private int SetPenaltyMino(){
			int setPenaltyMino = 0;
			//自分のハンデ数取得
			MultiPlayLobby.LobbyPlayerData playerData = multiLobby.GetPlayerData( multiLobby.GetMyPlayerID() );
			// Without data for this player nothing is inserted, and that includes the time-up
			// rows.
			if( playerData == null ) return 0;
			int handicap = playerData.handicap;
			//登場させるおじゃま数計算
			foreach( PenaltyData p in penaltyMinoList ){
				int num = p.penaltyMinoNum;
				//登場設定
				if( num > 0 ){
					// Each opponent's garbage goes in as its own block, colored by that opponent's
					// ID, with this player's handicap shaping the holes; the count is then zeroed
					// both locally and through NetWiFiObjectUtil.
					CreatePenaltyMino( num, p.playerId, handicap );
					NetWiFiObjectUtil.ClearPenaltyMino( p.playerId );//ナカマのおじゃまミノカウント クリア
					p.penaltyMinoNum = 0;
					//通知送信
					ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eIdWiFiClearedPenaltyNoticeUpdate, p.playerId );
					setPenaltyMino += num;
				}
			}
			//送りおじゃま登場通知
			if( setPenaltyMino > 0 ){
				ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eIdWiFiReceivedPenalty, setPenaltyMino );
			}
			//TIMEUPの邪魔を登場させる
			if( mMain.IsTimeUp ){
				// i ends as the number of thresholds reached: timeUpDropCount 1 to 10 gives 1 row,
				// 11 to 20 gives 2, 21 to 30 gives 3, and 31 or more gives 4.
				int i = 0;
				for( ; i < TIME_UP_PENALTY.Length ; i++ ){
					if( timeUpDropCount < TIME_UP_PENALTY[i] ) break;
				}
				// Time-up rows use player ID -1, which falls to the default color, with handicap 4
				// and random holes; they are not counted in the return value.
				CreatePenaltyMino( i, -1, 4, true );
			}
			return setPenaltyMino;
		}
		//練習用のおじゃまミノ登場
		private int SetPracticeMino(){
			int setNum = 0;
			// Example: drop 120 matches {120, 2} and adds 2 rows, while drop 125 stops at {130, 2}
			// and adds none.
			if( totalDropCount < PRACTICE_MINO_MAX_DROP ){
				for( int i = 0;i < PRACTICE_MINO.GetLength(0);i++ ){
					if( totalDropCount == PRACTICE_MINO[i,0] ){
						setNum = PRACTICE_MINO[i,1];
						break;
					} else if( totalDropCount < PRACTICE_MINO[i,0] ) break;
				}
			} else {
				// From drop 160 on, drops 160, 170, 180 and so on each add 4 rows.
				if( totalDropCount % PRACTICE_MINO_MAX_INTERVAL == 0 ) setNum = PRACTICE_MINO_MAX_MINO;
			}
			if( setNum > 0 ){
				CreatePenaltyMino( setNum, -1, 4, true );
				ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eIdWiFiReceivedPenalty, setNum );
			}
			return setNum;
		}
		
		/*----------------------------------------------
		 * ネットワーク対戦おじゃまミノ送信
		 --------------------------------------------*/
		//クリアライン送信
		private void SendClearLine(){
			// Returns in solo mode, without a lobby, or when attackTarget is not a valid index, as
			// happens with no opponents.
			if( multiLobby == null || NetWiFiObjectUtil.GetSoloMode() || attackTarget >= penaltyMinoList.Count ) return;
			//相手決め
			bool isAllClear = mMatrix.IsAllCleared();
			// isAllClear and GetAttackLine both read IsAllCleared on the board as it is after the
			// cleared rows were removed.
			int offset = this.GetAttackLine();
			if( offset <= 0 ) return;
			//おじゃま数減算
			if( !isAllClear ){
				if( attackTarget < penaltyMinoList.Count && penaltyMinoList[ attackTarget ] != null ) SendOffsetMino( penaltyMinoList[ attackTarget ].playerId, offset );
			} else {
				// An all clear offsets the full attack against every opponent, not only the
				// target.
				foreach( PenaltyData p in penaltyMinoList ){
					SendOffsetMino( p.playerId, offset );
				}
			}
			//すべてのおじゃまが打ち消しされているか
			offset = 0;
			// After offsetting, the sum over all entries shows whether any garbage is still
			// pending against this board.
			foreach( PenaltyData p in penaltyMinoList ){
				offset += p.penaltyMinoNum;
			}
			if( offset <= 0 ) ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eIdWiFiNoPenaltyExist, null );
			//攻撃対象の切り替え
			ChangeTarget();
		}
		//おじゃまミノ数送信
		private void SendOffsetMino( int attackId,int pMino ){
			//おじゃまミノ相殺
			int setMino = NetWiFiObjectUtil.SubPenaltyMino( attackId, pMino );
			// A non-negative result is taken to mean this sender's pending count is fully
			// cancelled, and its value is what is left to forward. A negative result's magnitude
			// stays pending; for example -2 leaves penaltyMinoNum at 2.
			if( setMino >= 0 ){
				PenaltyData data = penaltyMinoList.Find( p => p.playerId == attackId );
				if( data != null ){
					data.penaltyMinoNum = 0;
					ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eIdWiFiClearedPenaltyNoticeUpdate, data.playerId );
				}
				//おじゃま数送信
				NetWiFiObjectUtil.ClearPenaltyMino( attackId );
				ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eIdWiFiSendPenaltyComp, new PenaltyData( attackId, setMino ) );
				// A remainder of zero still posts the completion notice but sends nothing over the
				// network.
				if( setMino > 0 ){
					NetWiFiObjectUtil.SendPenaltyMino( attackId, setMino );
				}
			} else {
				PenaltyData data = penaltyMinoList.Find( p => p.playerId == attackId );
				if( data != null ){
					data.penaltyMinoNum = setMino * -1;
				}
			}
		}
		
		//ターゲット切り替え
		//最初の攻撃対象を決める(先攻('player'が若い順に対象決定))
		private void InitTarget(){
			// Example with four players and own ID 1: the list holds players 0, 2 and 3, Count 3
			// is above 1, so the start index is 1, which is player 2.
			if( penaltyMinoList.Count > multiLobby.GetMyPlayerID() ){
				attackTarget = multiLobby.GetMyPlayerID();
			} else {
				attackTarget = 0;
			}
		}
		//攻撃対象切り替え
		private void ChangeTarget( bool isSendMessage = true ){
			int prevTarget = attackTarget;
			//iDエリアの終盤から 敗北していないプレイヤーを対象にする
			int setTarget = -1;
			// setTarget becomes the lowest index whose rank is 0, the value both loops treat as an
			// opponent to attack; if there is none, the target is kept.
			for( int i = 0;i < penaltyMinoList.Count;i++ ){
				if( NetWiFiObjectUtil.GetRank(penaltyMinoList[i].playerId) == 0 ){
					setTarget = i;
					break;
				}
			}
			if( setTarget < 0 ) return;
			// Looks for the next rank-0 opponent after the current index and wraps to setTarget
			// when none follows; for example target 2 of 3, with index 0 still at rank 0, becomes
			// 0.
			for( int i = attackTarget + 1;i < penaltyMinoList.Count;i++ ){
				if( NetWiFiObjectUtil.GetRank( penaltyMinoList[i].playerId ) == 0 ){
					attackTarget = i;
					break;
				}
			}
			if( attackTarget == prevTarget ) attackTarget = setTarget;
			// CheckTarget passes false and sends its own display notice instead.
			if( prevTarget != attackTarget && isSendMessage ) ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eIdWiFiDisplayAttackTarget, attackTarget );
		}
		//攻撃対象監視
		private void CheckTarget(){
			if( multiLobby == null || NetWiFiObjectUtil.GetSoloMode() || attackTarget >= penaltyMinoList.Count ) return;
			int prevTarget = attackTarget;
			//他プレイヤーの攻撃対象を決める（最上位のおじゃまミノに近付いたら即攻撃対象に変更）
			int offset = penaltyMinoList[attackTarget].penaltyMinoNum;
			int count = 0;
			foreach( PenaltyData data in penaltyMinoList ){
				if(data.penaltyMinoNum > offset ){
					offset = data.penaltyMinoNum;
					attackTarget = count;
				}
				count++;
			}
			// An opponent at rank 3 or more is passed over by moving on with ChangeTarget.
			if( NetWiFiObjectUtil.GetRank( penaltyMinoList[attackTarget].playerId ) >= 3 ){
				ChangeTarget( false );
			}
			//表示切り替えを送信
			if( prevTarget != attackTarget ) ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eIdWiFiDisplayAttackTarget, attackTarget );
		}

		//攻撃相手の選択(今は即時変更、WiFi後はおじゃまミノが貯まったら差し替わる予定)
		private bool SelectTarget(){
			//全消しの場合全員に送る
			if(mMatrix.IsAllCleared()){
				return true;
			}
			//おじゃまミノ数が一番多い人を選ぶ
			int maxPenalty = 0;
			int playerId = -1;
			foreach( PenaltyData data in penaltyMinoList ){
				if( data.penaltyMinoNum > maxPenalty ){
					maxPenalty = data.penaltyMinoNum;
					playerId = data.playerId;
				}
			}
			//相手が見つかったらリターン
			if(playerId >= 0){
				attackTarget = playerId;
				return false;
			}
			//存在しなかった場合順番で回す
			attackTarget++;
			if(attackTarget >= penaltyMinoList.Count){
				attackTarget = 0;
			}
			return false;
		}
		/*----------------------------------------------
		 * ネットワーク対戦
		 * おじゃまミノ数取得.
		 * 引数	なし
		 * 戻り値	おじゃまミノ数
		 --------------------------------------------*/
		private int GetAttackLine(){
			int attackLine = 0;
			
			DRASANEX.ObnerixCore.TetriminoResult result = mScoreSystem.GetResult();
			if( result == null ) return attackLine;
			// Example: a T-spin double right after an obnerix gives code 6 with preTypeCode 4, so
			// B2B is set, 6 becomes typeB2BTspinDouble, and the attack is 5.
			int typeCode = (int)mLineClearCount;
			//TスピンかミニTスピン
			if( result.mRotationSpecialMove == DRASANEX.ObnerixCore.RotationSpecialMove.Type.miniTSpin || result.mRotationSpecialMove == DRASANEX.ObnerixCore.RotationSpecialMove.Type.tSpin ){
				typeCode += TYPE_TSPIN;
			}
			//連続TスピンかTetrisタイプか判定
			if( preTypeCode >= 4 && preTypeCode <= 7 && typeCode >= 4 && typeCode <= 7 ){
				isB2B = true;
			} else {
				isB2B = false;
			}
			preTypeCode = typeCode;
			//BtoBだった場合攻撃数上昇
			if( isB2B ) {
				switch( typeCode ){
					// Remaps codes 4..7 onto the B2B members of LineClearType. A T-spin obnerix (8)
					// is never reached by this remap.
					case 4: typeCode = (int)LineClearType.typeB2BObnerix; break;
					case 5: typeCode = (int)LineClearType.typeB2BTspinSingle; break;
					case 6: typeCode = (int)LineClearType.typeB2BTspinDouble; break;
					case 7: typeCode = (int)LineClearType.typeB2BTspinTriple; break;
				}
			}
			//全消しだった場合攻撃数上昇
			if(mMatrix.IsAllCleared()){
				// An all clear overrides every other type and gives PENALTY_ALL_CLEAR whatever
				// lines were cleared.
				typeCode = (int)LineClearType.typeAllClear;
			}
			//攻撃数変化
			switch( typeCode ){
				case (int)LineClearType.typeSingle: attackLine = PENALTY_SINGLE; break;
				case (int)LineClearType.typeDouble: attackLine = PENALTY_DOUBLE; break;
				case (int)LineClearType.typeTriple: attackLine = PENALTY_TRIPLE; break;
				case (int)LineClearType.typeObnerix: attackLine = PENALTY_OBNERIX; break;
				case (int)LineClearType.typeTspinSingle: attackLine = PENALTY_TSPIN_SINGLE; break;
				case (int)LineClearType.typeTspinDouble: attackLine = PENALTY_TSPIN_DOUBLE; break;
				case (int)LineClearType.typeTspinTriple: attackLine = PENALTY_TSPIN_TRIPLE; break;
				case (int)LineClearType.typeB2BTspinSingle: attackLine = PENALTY_B2B_TSPIN_SINGLE; break;
				case (int)LineClearType.typeB2BTspinDouble: attackLine = PENALTY_B2B_TSPIN_DOUBLE; break;
				case (int)LineClearType.typeB2BTspinTriple: attackLine = PENALTY_B2B_TSPIN_TRIPLE; break;
				case (int)LineClearType.typeB2BObnerix: attackLine = PENALTY_B2B_OBNERIX; break;
				case (int)LineClearType.typeAllClear: attackLine = PENALTY_ALL_CLEAR; break;
			}
			
			return attackLine;
		}
		
		/*----------------------------------------------
		 * ネットワーク対戦
		 * おじゃまミノ作成.
		 * 引数	penaltyMinoCount	おじゃまミノ数
		 *		playerId			不自然な色を使わないために使用するプレイヤーID
		 *		handicap			ハンデの数値
		 * 戻り値	実際に配置したライン数
		 --------------------------------------------*/
		private int CreatePenaltyMino( int penaltyMinoCount, int playerId, int handicap, bool isForceRandom = false ){
			if( multiLobby == null ) return 0;
			//下ので一番大きい数値
			int botton = mMatrix.GetNumRows() - 1;
			//今上にある最高点
			int topMino = MatrixUtils.GetTopMinoRow( mMatrix );
			//置く数も絞る
			int setMinoNum = topMino + penaltyMinoCount >= botton ? botton - topMino : penaltyMinoCount;
			DRASANEX.ObnerixCore.TetriminoId.Type minoType = GetPlayerColor( playerId );//おじゃまミノの色
			//今あるミノを足す（繰り返し回数は最高点座標分）
			for( int i = topMino;i >= 0;i-- ){
				for( int ii = 0;ii < mMatrix.GetNumColumns();ii++ ){
					DRASANEX.ObnerixCore.Mino mino = mMatrix.GetAt( ii, i );
					mMatrix.SetAt( mino, ii, i + setMinoNum );
				}
			}
			//迫りミノを生成し出す位置を順次進めて設置
			int topMinoColumn = MatrixUtils.GetTopMinoColumn( mMatrix );//今一番上にあるミノの列
			int lineCount = 1;//ブランクを入れる間隔カウント
			// Each new row gets one empty cell at topMinoColumn and a new mino of minoType in
			// every other column.
			for( int i = setMinoNum - 1;i >= 0;i-- ){

				//迫りミノをランダムに登場させるか
				if( isForceRandom ){
					// Forced random rows each pick any column, so consecutive rows may share a
					// hole.
					topMinoColumn = UnityEngine.Random.Range( 0, mMatrix.GetNumColumns() );
				} else {
					// The first row filled keeps the column from GetTopMinoColumn; later rows ask
					// GetBlankColumn, passing lineCount, which starts at 1 and counts the rows
					// filled.
					if( i != setMinoNum - 1 ){//下に何かミノがあるかどうかの判定をとる
						topMinoColumn = GetBlankColumn( topMinoColumn, handicap, lineCount );
					}
				}
				for( int ii = 0;ii < mMatrix.GetNumColumns();ii++ ){
					//空白にするか、迫りミノにするか順次入れていく（繰り返し回数は列数分）
					//topMinoColumn参照のミノはブランク
					if( ii == topMinoColumn ){
						//ミノを空に設定
						mMatrix.SetAt( null,ii, i );
					} else{
						//ミノを作る
						DRASANEX.ObnerixCore.Mino mino = DRASANEX.ObnerixCore.MinoFactory.Create( new sTetriminoInfo { tetriminoType = minoType }, DRASANEX.ObnerixCore.Orientation.Type.first );
						mMatrix.SetAt( mino, ii, i );
					}
				}
				lineCount++;
			}
			// Observers are notified once, after all rows are moved and filled.
			mMatrix.NotifyObservers( (int)DRASANEX.ObnerixQuest.QuestMatrix.UpdateParam.eUpdate );
			return setMinoNum;
		}
		
		//おじゃまミノの色取得
		private DRASANEX.ObnerixCore.TetriminoId.Type GetPlayerColor( int playerId ){
			DRASANEX.ObnerixCore.TetriminoId.Type minoType = DRASANEX.ObnerixCore.TetriminoId.Type.typeZ;
			// Garbage color depends on the sender ID; any other ID, including -1 for time-up and
			// practice rows, gets typeS.
			switch( playerId ){
				case 0: minoType = DRASANEX.ObnerixCore.TetriminoId.Type.typeZ; break;
				case 1: minoType = DRASANEX.ObnerixCore.TetriminoId.Type.typeJ; break;
				case 2: minoType = DRASANEX.ObnerixCore.TetriminoId.Type.typeO; break;
				default: minoType = DRASANEX.ObnerixCore.TetriminoId.Type.typeS; break;
			}
			return minoType;
		}
		
		//ブランク設定
		private int GetBlankColumn( int preBlank, int handicap, int lineCount ){
			//ハンデがなければ指定なし
			if( handicap >= NO_MATCH_LINE.Length ) return preBlank;
			//すでにない時は終了
			int rate = UnityEngine.Random.Range( 0,MAX_HANDICAP );
			// Integer Random.Range excludes the maximum, so rate is 0 to 3. The hole moves when
			// rate is below the handicap or lineCount is a multiple of NO_MATCH_LINE[handicap].
			// Handicap 4 always moves it, and handicap 2 moves it half the time plus on every 4th
			// row.
			if( rate >= handicap && lineCount % NO_MATCH_LINE[handicap] != 0 ) return preBlank;
			//前に空白があった場合は違う数字をつくる
			int blankNum = UnityEngine.Random.Range( 0, mMatrix.GetNumColumns() - 1 );//0～8の数字を出す
			//0～8の数字を出し、その数字が前の数字と同じだったら+1し、被らないようにする(0～8の数字を重複しないように選ぶ処理を減らす）
			if( blankNum >= preBlank ) blankNum ++;
			return blankNum;
		}
		
		
		//WiFiチュートリアル関連追加
		public int GetTotalDropMino(){ return totalDropCount; }
	}
}
