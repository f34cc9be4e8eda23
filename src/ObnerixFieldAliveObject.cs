/// <summary>
/// Unity component holding an alive flag that Init sets back to true.
/// </summary>
public class ObnerixFieldAliveObject : UnityEngine.MonoBehaviour
{
	public bool alive = true;
	
	public bool Alive {
		get { return alive; }
		set { alive = value; }
	}
	
	public void Init () {
		alive = true;
	}
	
}
