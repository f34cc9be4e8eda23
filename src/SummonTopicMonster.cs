/*
 * Shows a monster model that fades in and spins around the vertical axis. loadPostProc starts the
 * model transparent and fades it to full alpha over half a second. createModelPostProc pushes
 * quadruped and dragon skeletons forward along z and resets the spin to -45 degrees.
 * updateTransform runs per update, pins this transform at zOffset and adds a fixed step to the
 * spin.
 */
using UnityEngine;

public class SummonTopicMonster : Monster2D
{
	/*================================================================================================*/
	private const float FADE_IN_TIME = 0.5f;				//フェードイン時間（秒）
	private const float FPS = 30f;							//アニメーションのFPS
	private const float ROTATE_SECONDS = 8f;				//１周にかかる時間（秒）
	/// <summary>
	/// Added once per updateTransform call, whatever dt is. At 30 calls a second this is 45 degrees
	/// a second, one full turn in 8 seconds.
	/// </summary>
	private const float ROTATE_DELTA = 1.5f;				//１フレーム当たりの回転度
	private const float INITIAL_ROTATE = -45f;				//初回の回転角度
	
	private float modelRotate = 0f;
	
	
	/*================================================================================================*/
	protected override void loadPostProc()
	{
		// Skips the fade when loading reported an error.
		if(mob.IsError)
			return;
		
		Color col = Color.white;
		col.a = 0f;
		mob.SetColor(col);
		// Switches to the transparent shader so the zero alpha and the fade take effect.
		mob.SetShader(transShader);
		FadeTo(1f, FADE_IN_TIME);
	}

	/*------------------------------------------------------------------------------------------------*/
	protected override void createModelPostProc()
	{
		if(null == mob)
			return;
		
		Vector3 locScl = mob.LocalScale;
		Vector3 vPos = Vector3.zero;
		Bounds bnds = mob.Bounds;
		
		switch(mob.SkelID)
		{
			case MonsterModelData.Skeleton.Only1_e:
				break;
			case MonsterModelData.Skeleton.Only2_e:
				break;
			case MonsterModelData.Skeleton.Parson1_e:
				break;
			case MonsterModelData.Skeleton.Parson2_e:
				break;
			case MonsterModelData.Skeleton.Parson3_e:
				break;
			case MonsterModelData.Skeleton.Quadruped1_e:
				// Quadrupeds move forward by 75% of half their scaled depth, dragons by 40%. All
				// other skeletons stay at z 0.
				adjustZPosition(ref bnds, ref vPos, 0.75f);
				break;
			case MonsterModelData.Skeleton.Quadruped2_e:
				adjustZPosition(ref bnds, ref vPos, 0.75f);
				break;
			case MonsterModelData.Skeleton.Dragon1_e:
				adjustZPosition(ref bnds, ref vPos, 0.4f);
				break;
			case MonsterModelData.Skeleton.Bird1_e:
				break;
		}
		
		// Writes the scale back unchanged.
		mob.LocalScale = locScl;
		modelRotate = INITIAL_ROTATE;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	protected override void updateTransform(float dt)
	{
		Vector3 vPos = Vector3.zero;
		vPos.z += zOffset;
		transform.localPosition = vPos;
		
		const float val = ROTATE_DELTA;
		modelRotate += val;
		
		// Wraps the angle so it stays near the 0 to 360 range: 360.5 becomes 0.5.
		if(modelRotate > 360f)
			modelRotate -= 360f;
		
		transform.localRotation = Quaternion.AngleAxis(modelRotate, Vector3.up);
	}
	
	
	/*================================================================================================*/
	private void adjustZPosition(ref Bounds bounds, ref Vector3 pos, float percent)
	{
		if(null == mob || monsterInfo == null)
			return;
		
		// With bounds max z 2, scale 1 and percent 0.75, this gives 2 × 1 × 0.5 × 0.75 = 0.75.
		pos.z = bounds.max.z * monsterInfo.scale * 0.5f * percent;
		mob.LocalPos = pos;
	}
	
}
