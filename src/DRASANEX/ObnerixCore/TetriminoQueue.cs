/*
 * Keeps a bounded queue of upcoming pieces drawn from a generator through a filter, which defaults
 * to NoGeneratorFilter. Dequeue hands out the front piece and immediately generates a replacement,
 * posting a dequeued and then an enqueued message. Once filled, the queue therefore stays at its
 * size. Fill tops the queue up, and Reset empties it and resets the generator. Save and Load copy
 * the generator state and the queued pieces to and from play info.
 */
namespace DRASANEX.ObnerixCore
{
    public class TetriminoQueue : Observable
    {
        protected Queue<sTetriminoInfo>     mQueue;
        protected ITetriminoGenerator       mGenerator;
        protected IGeneratorFilter          mFilter;

        public TetriminoQueue( ITetriminoGenerator generator, int queueSize )
        {
            UnityEngine.Debug.Log( "----------queue size" + queueSize );
            mQueue     = new Queue<sTetriminoInfo>( queueSize );
            mGenerator = generator;
            mFilter    = null;
            // Installs the default filter so GenerateTetrimino has a filter to call.
            SetFilter();
        }

        public static QueueIterator<sTetriminoInfo> NewIterator( TetriminoQueue queue )
        {
            return new QueueIterator<sTetriminoInfo>( queue.mQueue );
        }

        public virtual void Destruct()
        {
            mFilter = null;
        }

        public int GetQueueCapacity() { return mQueue.GetCapacity(); }

        public virtual sTetriminoInfo Dequeue()
        {
            sTetriminoInfo info = mQueue.Dequeue();
            ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eTetriminoQueueDequeued, null );
            // The replacement keeps the count unchanged: a full queue of 5 stays at 5.
            Enqueue();
            return info;
        }

        public virtual sTetriminoInfo ForceDequeue()
        {
            // Unlike Dequeue, an empty queue yields an invalid piece type instead of dequeuing.
            // Nothing is generated to replace a piece that is taken.
            if ( mQueue.IsEmpty() )
            {
                return new sTetriminoInfo() { tetriminoType = TetriminoId.Type.typeInvalid };
            }
            return mQueue.Dequeue();
        }

        public virtual bool ForceEnqueue( sTetriminoInfo type )
        {
            // Returns whether the queue accepted the piece.
            return mQueue.Enqueue( type );
        }

        public virtual void Reset()
        {
            // Restores the default filter, so any filter set earlier is dropped.
            SetFilter();
            while ( !mQueue.IsEmpty() )
            {
                mQueue.Dequeue();
            }
            mGenerator.Reset();
        }

        public void Fill()
        {
            while ( !mQueue.IsFull() )
            {
                Enqueue();
                UnityEngine.Debug.Log( "TetriminoQueue.Fill:" );
            }
        }

        public void SetFilter( IGeneratorFilter filter )
        {
            // A null filter is ignored and the current one is kept.
            if ( filter != null )
            {
                mFilter = filter;
            }
        }

        public void Enqueue()
        {
            sTetriminoInfo info = GenerateTetrimino();
            mQueue.Enqueue( info );
            ObnerixCoreMessaging.GetServer().MessageSend( (int)ObnerixCoreMessage.Id.eTetriminoQueueEnqueued, null );
        }

        private void SetFilter()
        {
            SetFilter( new NoGeneratorFilter() );
        }

        public virtual sTetriminoInfo GenerateTetrimino()
        {
            TetriminoId.Type type = mFilter.DoFilter( mGenerator );
            return new sTetriminoInfo( type ) { additionalInfo = -1 };
        }

        public virtual void Save( PuzzleData.ObnerixPlayInfo playInfo )
        {
            if ( playInfo == null )
            {
                return;
            }
            if ( mGenerator != null )
            {
                mGenerator.Save( new TetriminoGeneratorData( playInfo ) );
            }
            if ( mQueue.IsEmpty() )
            {
                return;
            }

            // Each piece is dequeued and enqueued again, so after a full pass over the pieces held
            // the order is unchanged.
            playInfo.queueType = new System.Collections.Generic.List<PuzzleData.QueueInfo>();
            // GetSize is read on each pass. Every dequeue is matched by an enqueue, so the size
            // stays constant and the loop visits each piece once.
            for ( int i = 0; i < mQueue.GetSize(); i++ )
            {
                sTetriminoInfo info = mQueue.Dequeue();
                PuzzleData.QueueInfo queueInfo = new PuzzleData.QueueInfo();
                queueInfo.type      = (int)info.tetriminoType;
                queueInfo.attribute = info.color;
                playInfo.queueType.Add( queueInfo );
                mQueue.Enqueue( info );
            }
        }

        public virtual void Load( PuzzleData.ObnerixPlayInfo playInfo )
        {
            if ( playInfo == null )
            {
                return;
            }
            if ( mGenerator != null )
            {
                // Generator state is restored before any generation, so the pieces made by Fill
                // below follow the saved generator.
                mGenerator.Load( new TetriminoGeneratorData( playInfo ) );
            }
            if ( playInfo.queueType != null && playInfo.queueType.Count > 0 )
            {
                foreach ( PuzzleData.QueueInfo queueInfo in playInfo.queueType )
                {
                    sTetriminoInfo info = new sTetriminoInfo( (TetriminoId.Type)queueInfo.type );
                    info.color = queueInfo.attribute;
                    mQueue.Enqueue( info );
                }
            }
            // Saved pieces come first; Fill then generates only as many pieces as are needed to
            // reach capacity.
            if ( !mQueue.IsFull() )
            {
                Fill();
            }
        }
    }
}
