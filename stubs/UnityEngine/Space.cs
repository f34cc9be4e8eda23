// Stand-in for the engine's UnityEngine.Space (engine stand-in): the space Transform.Translate/Rotate work in.
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1,
	}
}
