/// <summary>
/// Binds an ImageButton message on this object with no handler during initialization; setting
/// Delegate binds it again with the given handler.
/// </summary>
public class AdditionalTerms : InitializedObjectBase
{
	public UIMessage.EventHandler	Delegate
	{
		set
		{
			UIMessageManager.BindButtonMessage<ImageButton>(null, base.gameObject, value, null, null, null, 0);
		}
	}

	protected override void	InitializeObject()
	{
		UIMessageManager.BindButtonMessage<ImageButton>(null, base.gameObject, null, null, null, null, 0);
	}
}
