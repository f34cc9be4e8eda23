/*
 * Drives the quest version of the next-piece queue display from two messages. An update message
 * redraws the queued pieces only while display is enabled. A display-switch message, registered in
 * the constructor, flips that flag and at once clears or redraws the pieces to match. The flag
 * starts true, so the queue shows until a switch message says otherwise.
 */
using UnityEngine;

namespace DRASANEX.ObnerixQuest {
/**
クエスト用キューView.
*/
public class QuestQueueView : global::QueueView {

	private bool				mIsEnable;		// 表示を有効化

	public QuestQueueView( ObnerixBase main, global::DRASANEX.ObnerixCore.TetriminoQueue queue ) : base( main, queue ) {

		mIsEnable = true;

		// メッセージハンドラ設定.
		global::DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().AddHandler( this,	1114,	false );
	}

	public override bool HandleMessage( int messageId, object pMessage ) {

		bool				ret = false;

		switch( messageId ) {

		case 1035:						/** 更新. */
			if( mIsEnable ) {
				UpdateQueueTetrimino();
				ret = true;
			}
			break;

		case 1114:						/** 表示切替. */
		  {
			if( pMessage != null ) {
				global::DRASANEX.ObnerixCore.MessageParam<bool>	isDisplay = (global::DRASANEX.ObnerixCore.MessageParam<bool>)pMessage;
				
				// デフォルトは表示、ブロックが表示ラインにかかったら消す.
				if( isDisplay.Param == true ) {
					// The flag is cleared before erasing so that later update messages do nothing
					// until a false parameter turns display back on.
					mIsEnable = false;
					ClearQueueTetrimino();
				}
				else {
					mIsEnable = true;
					UpdateQueueTetrimino();
				}
			}
			ret = true;
			break;
		  }
		}

		return ret;
	}

	/**
	消去.
	*/
	void ClearQueueTetrimino() {

		int					i;

		for( i = 0; i < 3; i++ ) {

			global::ObnerixBase.ObnerixField[,]				drop;

			drop = (global::ObnerixBase.ObnerixField[,])mBase.NextDropBufArray[i];
			if( drop != null ) {
				clearDrop( drop );
			}
		}
	}
}

}	/** EA. */
