/// <summary>
/// Waits for the scene fade to end, then runs ResourceDownload as a paused sub-scene whose cancel
/// action sends the app to the home screen. When ResourceDownload ends, EndSubSceneNotify resumes
/// this scene and steps the phase to exit_e, which exits with code 0.
/// </summary>
public class UpdateCheck : SceneBase
{
	private enum Phase
	{
		first_e,
		download_e,
		exit_e
	}

	private Phase phase;

	public UpdateCheck()
	{
	}

	protected override void AwakeScene()
	{
	}

	protected override void UpdateScene()
	{
		switch (phase)
		{
		case Phase.first_e:
			if (sceneIsFadeEnd())
			{
				phase = Phase.download_e;
			}
			break;
		case Phase.download_e:
		{
			ResourceDownload resourceDownload = entrySubScene<ResourceDownload>();
			resourceDownload.setDownloadCancelDelegate(delegate
			{
				PluginInterface.GotoHome();
				return true;
			});
			// The scene is paused right after the sub-scene is entered. Only EndSubSceneNotify
			// resumes it and moves past download_e.
			scenePause();
			break;
		}
		case Phase.exit_e:
			sceneExit(new EndResult(0));
			break;
		}
	}

	protected override void DestroyScene()
	{
	}

	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		if (endScene.GetType() == typeof(ResourceDownload))
		{
			sceneResume();
			// phase++ moves from download_e to exit_e, so it relies on the order of the Phase
			// members.
			phase++;
		}
	}
}
