using UnityEngine;

public class launch : MonoBehaviour
{
    void Start()
    {
        // Reports the app launch to the install-tracking service once, when this object starts.
        Partytrack.start(1,"sample");
    }

    // Update is called once per frame
    void Update()
    {
    }
}
