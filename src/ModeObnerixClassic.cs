/*
 * Scene whose lifecycle overrides only log the object's name and the hook called. UpdateScene does
 * nothing, and neither SceneParam.param nor obnerixAtlas is read here.
 */
using UnityEngine;

public class ModeObnerixClassic : SceneBase
{
	public class SceneParam
	{
		public QuestParam param;
	}

	protected UIAtlas obnerixAtlas;

	// Use this for initialization
	protected override void AwakeScene()
	{
		Debug.Log (this.gameObject.name + "::AwakeScene()" );

	}

	protected override void StartScene ()
	{
		Debug.Log (this.gameObject.name + "::StartScene()" );

	}
	
	protected override void UpdateScene ()
	{
		
	}
	
	protected override void DestroyScene()
	{
		Debug.Log (this.gameObject.name + "::DestroyScene()" );

	}
	
	protected override void EndSubSceneNotify( SceneBase endScene, SceneBase.EndResult result )
	{
		Debug.Log (this.gameObject.name + "::EndSubSceneNotify()" );

	}

}
