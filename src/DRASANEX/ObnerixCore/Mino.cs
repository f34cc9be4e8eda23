/*
 * Holds the state of one mino: its type, orientation, primary and alternate colors, group id,
 * three integer info values, free-falling and heavy flags, and eight attachment flags toward
 * neighbouring cells. Callers read and write this state through paired getters and setters, and
 * Clone and Copy carry most of it from one instance to another. GetCornerVertexType reads three
 * attachment flags around a requested corner and classifies that corner's vertex shape from which
 * of them are set.
 */
using System;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixCore
{
	public class Mino
	{
		/// <summary>
		/// Every attachment flag starts cleared and the group id and info values start at -1, while
		/// mAltColor keeps the enum's default value until SetAltColor is called.
		/// </summary>
		public Mino()
		{	mType			= MinoType.Type.first;
			mOrientation	= Orientation.Type.first;
			mColor			= Coloring.ID.invalid;
			mGroupID		= InvalidGroupId;
			mAdditionalInfo = -1;
			mInfoType       = -1;
			mInfoTypeId     = -1;
			mIsFreeFalling	= false;
			mIsHeavy        = false;
			SetAttachedInAllDirection(false);

		}   
		~Mino()
		{
		}
		public Orientation.Type GetOrientation() 
		{	
			return mOrientation; 
		}
		public void SetOrientation(Orientation.Type orientation) 
		{
			mOrientation=orientation;
		}
		public Coloring.ID GetColor()
		{	
			return mColor;
		}
		public void SetColor(Coloring.ID id)
		{	
			mColor=id;
		}
		/// <summary>
		/// The alternate color is returned only when Coloring.IsValid accepts it; otherwise the
		/// primary color is returned, so callers always get a color back.
		/// </summary>
		public Coloring.ID GetAltColor()
        {
            if (Coloring.IsValid(mAltColor))
            {
                return mAltColor;
            }

            return GetColor();

        }
        public void SetAltColor(Coloring.ID id)
        {
            mAltColor = id;
        }
		public int GetAdditionalInfo() 
		{ 
			return mAdditionalInfo; 
		}
		
		public void SetAdditionalInfo(int additionalInfo)
		{
			mAdditionalInfo = additionalInfo;
		}
		public int GetInfoType()
		{
			return mInfoType;
		}
		public void SetInfoType(int infoType)
		{
			mInfoType = infoType;
		}
		public int GetInfoTypeId()
		{
			return mInfoTypeId;
		}
		public void SetInfoTypeId(int infoTypeId)
		{
			mInfoTypeId = infoTypeId;
		}
		public virtual MinoType.Type GetMinoType() 
		{ 
			return mType; 
		}
		public virtual void SetMinoType(MinoType.Type type) 
		{ 
			mType = type;
		}
		public short GetGroupID()
		{
			return mGroupID;
		}
		public void SetGroupID(short groupID)
		{
			mGroupID = groupID;
		}
		/// <summary>
		/// Builds a fresh Mino and copies color, alternate color, orientation, the three info
		/// values, the eight attachment flags and the free-falling flag; type, group id and heavy
		/// flag keep the constructor's values.
		/// </summary>
		public Mino Clone()
		{	
			Mino clone = new Mino();
			clone.SetColor(GetColor());
			// Because this goes through GetAltColor, a source whose alternate color is invalid
			// gives the clone its primary color as the alternate color.
			clone.SetAltColor(GetAltColor());
			clone.SetOrientation(GetOrientation());
			clone.SetAdditionalInfo(GetAdditionalInfo());
			clone.SetInfoType(GetInfoType());
			clone.SetInfoTypeId(GetInfoTypeId());

			for (GroupNeighbours.Type neighbour = GroupNeighbours.Type.first; (int) neighbour < NeighbourCount; neighbour++)
			{
				clone.SetAttached(neighbour, IsAttached(neighbour));
			}
			
			clone.SetFreeFalling(mIsFreeFalling);
			return clone;
		}
		/// <summary>
		/// Overwrites the same fields Clone copies, taking them from the given mino; this
		/// instance's type, group id and heavy flag stay as they were.
		/// </summary>
		public void Copy(Mino mino)
		{
			SetColor(mino.GetColor());
			SetAltColor(mino.GetAltColor());
			SetOrientation(mino.GetOrientation());
			SetAdditionalInfo(mino.GetAdditionalInfo());
			SetInfoType(mino.GetInfoType());
			SetInfoTypeId(mino.GetInfoTypeId());

			for (GroupNeighbours.Type neighbour = GroupNeighbours.Type.first; (int) neighbour < NeighbourCount; neighbour++)
			{
				SetAttached(neighbour, mino.IsAttached(neighbour));
			}
			SetFreeFalling(mino.IsFreeFalling());
		}
		/// <summary>
		/// Only -1 is rejected, so any other value, including other negative numbers, counts as a
		/// valid group id.
		/// </summary>
		public static bool IsValidMinoGroupId(int id)
		{
			return (id != InvalidGroupId);
		}
		/// <summary>
		/// The enum value is used directly as an array index, so a value whose integer is outside 0
		/// to 7 throws IndexOutOfRangeException.
		/// </summary>
		public bool IsAttached(GroupNeighbours.Type neighbour)
		{
			return mIsAttached[(int) neighbour];				
		}
		public void SetAttached(GroupNeighbours.Type neighbour, bool isAttached)
		{
			mIsAttached[(int) neighbour] = isAttached;			
		}
		public void SetAttachedInAllDirection(bool isAttached)
		{
			// Walks neighbour enum values from first until their integer value reaches
			// NeighbourCount, setting each flag the same way.
			for (GroupNeighbours.Type neighbour = GroupNeighbours.Type.first; (int) neighbour < NeighbourCount; neighbour++)
			{
				SetAttached(neighbour,isAttached);
			}
		}
		public void	SetFreeFalling(bool isFreeFalling)	
		{ 
			mIsFreeFalling = isFreeFalling; 
		}
		public bool	IsFreeFalling()						
		{ 
			return mIsFreeFalling; 
		}
		public void SetHeavy(bool isHeavy)
		{
			mIsHeavy = isHeavy;
		}
		public bool IsHeavy()
		{
			return mIsHeavy;
		}
		/// <summary>
		/// Picks cornerNeighbour, cornerMinusNeighbour and cornerPlusNeighbour for the corner, then
		/// classifies: corner plus minus gives Invalid, corner plus plus gives Square, corner alone
		/// gives CCWRight, minus plus plus gives CWObtuse, minus alone gives CWRight, and none of
		/// these gives Acute.
		/// </summary>
		public CornerVertices.Type GetCornerVertexType(Corners.Type corner)
		{
			GroupNeighbours.Type cornerPlusNeighbour;
			GroupNeighbours.Type cornerNeighbour;
			GroupNeighbours.Type cornerMinusNeighbour;

			switch(corner)
			{
				case Corners.Type.NW:
					cornerMinusNeighbour  = GroupNeighbours.Type.west;
					cornerPlusNeighbour   = GroupNeighbours.Type.orientationCount;
					cornerNeighbour       = GroupNeighbours.Type.first;
					break;
				case Corners.Type.NE:
					cornerMinusNeighbour = GroupNeighbours.Type.first;
					cornerPlusNeighbour  = GroupNeighbours.Type.northEast;
					cornerNeighbour      = GroupNeighbours.Type.east;
					break;
				case Corners.Type.SE:
					cornerMinusNeighbour = GroupNeighbours.Type.east;
					cornerPlusNeighbour  = GroupNeighbours.Type.southEast;
					cornerNeighbour      = GroupNeighbours.Type.south;
					break;
				case Corners.Type.SW:
					cornerMinusNeighbour = GroupNeighbours.Type.south;
					cornerPlusNeighbour  = GroupNeighbours.Type.southWest;
					cornerNeighbour      = GroupNeighbours.Type.west;
					break;
				// Any value other than the four named corners is handled exactly like NW.
				default:
					//Means no corner, or the invalid one.
					cornerMinusNeighbour = GroupNeighbours.Type.west;
					cornerPlusNeighbour  = GroupNeighbours.Type.orientationCount;
					cornerNeighbour      = GroupNeighbours.Type.first;
					break;
			}

			if(mIsAttached[(int) cornerNeighbour])
			{
				if(mIsAttached[(int) cornerMinusNeighbour])
				{
					return CornerVertices.Type.Invalid;
				}
				// cornerPlusNeighbour is consulted only when exactly one of the other two flags is
				// set; for SE with east attached, south not and southEast attached, the code skips
				// this branch and returns CWObtuse.
				if(mIsAttached[(int) cornerPlusNeighbour])
				{
					return CornerVertices.Type.Square;
				}
				return CornerVertices.Type.CCWRight;
			}
			if(mIsAttached[(int) cornerMinusNeighbour])
			{
				if(mIsAttached[(int) cornerPlusNeighbour])
				{
					return CornerVertices.Type.CWObtuse;
				}
				return CornerVertices.Type.CWRight;
			}
			return CornerVertices.Type.Acute;
		}

		private const short					InvalidGroupId = -1;
		/// <summary>
		/// Sets both the attachment array size and the bound every neighbour loop stops at.
		/// </summary>
		private const int					NeighbourCount = 8;

		private MinoType.Type				mType;
		private Orientation.Type			mOrientation;
		private Coloring.ID					mColor;
		private Coloring.ID					mAltColor;
		private short						mGroupID;
		private bool[]						mIsAttached = new bool[NeighbourCount];
		private int                         mInfoType;
		private int                         mInfoTypeId;
		private int							mAdditionalInfo;
		private bool						mIsFreeFalling;
		private bool                        mIsHeavy;
	}
}
