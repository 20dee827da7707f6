using UnityEngine;

public class Cube : MonoBehaviour
{
    void Start()
    {
        // Each Start sends one AdTrace event with this token string as given.
        io.adtrace.sdk.AdTrace.trackEvent (new io.adtrace.sdk.AdTraceEvent ("YOUR_EVENT_TOKEN"));
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
