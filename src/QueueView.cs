/*
 * Draws up to three upcoming tetriminos from a queue into the small next-piece buffers. The
 * constructor registers for the queue-update message, and HandleMessage redraws when it arrives.
 * Update does nothing, so drawing happens only on that message.
 */
using System;
using DRASANEX.ObnerixCore;


public class QueueView : CommonBaseView
{
	protected TetriminoQueue mQueue;




	public QueueView(ObnerixBase main, TetriminoQueue queue) : base(main)
	{
		mQueue = queue;

		ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessaging.Msg.MSG_UPDATEQUEUETETRIMINO, false);
	}

	public override bool HandleMessage(int messageId, object pMessage)
	{
		bool ret = false;

		switch ( messageId )
		{
		case (int)ObnerixCoreMessaging.Msg.MSG_UPDATEQUEUETETRIMINO:
			UpdateQueueTetrimino();
			break;
		}

		// Always returns false, even for the message it handles.
		return ret;
	}

	public override void Update(int param)
	{
	}

	//次のテトリミノ更新
	protected void UpdateQueueTetrimino()
	{
		QueueIterator<sTetriminoInfo> it = TetriminoQueue.NewIterator(mQueue);
		// Slot i stays tied to the queue position, so an invalid entry leaves its buffer undrawn
		// instead of moving later pieces up.
		for( int i = 0; i < 3; i++ ) {
			if( it.HasNext() ) {
					sTetriminoInfo info = it.GetNext();
					if ( info.tetriminoType != TetriminoId.Type.typeInvalid )
					{
						ObnerixBase.NextDrop next = new ObnerixBase.NextDrop();
						next.type = (int)info.tetriminoType;
						next.rot = 0;

						int dropPosX = 0;
						int dropPosY = 0;
						int tw = mBase.SmallBlockDrawWidth;
						int th = mBase.SmallBlockDrawHeight;
						// I, J and S shift down one small block, T shifts left half a block, and Z
						// shifts left and down half a block. Other types get no offset.
						switch ( next.type )
						{
						case (int)TetriminoId.Type.typeI :		//Iテトリミノ
							dropPosX = 0;
							dropPosY = th;	//1段ずらす
							break;
						case (int)TetriminoId.Type.typeJ :		//Jテトリミノ
							dropPosX = 0;
							dropPosY = th;	//1段ずらす
							break;
						case (int)TetriminoId.Type.typeL :		//Lテトリミノ
							dropPosX = 0;
							dropPosY = 0;
							break;
						case (int)TetriminoId.Type.typeO :		//Oテトリミノ
							dropPosX = 0;
							dropPosY = 0;
							break;
						case (int)TetriminoId.Type.typeS :		//Sテトリミノ
							dropPosX = 0;
							dropPosY = th;	//1段ずらす
							break;
						case (int)TetriminoId.Type.typeT :		//Ｔテトリミノ
							dropPosX = -(tw/2);
							dropPosY = 0;
							break;
						case (int)TetriminoId.Type.typeZ :		//Zテトリミノ
							dropPosX = -(tw/2);
							dropPosY = (th/2);
							break;
						}
						ObnerixBase.ObnerixField[,] TetriminoBuf = (ObnerixBase.ObnerixField[,])mBase.NextDropBufArray[i];

						// Each slot sits NextDrawHeight below the last, so slot 2 is at
						// NextDrawPosY plus offset plus twice NextDrawHeight. The piece is drawn
						// twice, once without NextDrawPosX and once with it.
						drawDropSmall(TetriminoBuf, next.type, next.rot, dropPosX, mBase.NextDrawPosY + dropPosY + (mBase.NextDrawHeight * i), info.color);
						drawDropSmall(TetriminoBuf, next.type, next.rot, mBase.NextDrawPosX + dropPosX, mBase.NextDrawPosY + dropPosY + (mBase.NextDrawHeight * i), info.color);
					}
			} // if
		} // for
	}

} // class QueueView
