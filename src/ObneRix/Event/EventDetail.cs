/*
 * Empty serializable abstract base; derived types supply all content.
 */
namespace ObneRix.Event
{
	[System.Serializable]
	public abstract class EventDetail
	{
	}
}
