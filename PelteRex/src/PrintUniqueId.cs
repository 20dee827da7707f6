using UnityEngine;

public class PrintUniqueId : MonoBehaviour
{
    void Start()
    {
        // Get the unique device ID
        string deviceId = SystemInfo.deviceUniqueIdentifier;
        // Writes the device identifier to the log at start.
        SelvoroLog.Log("Device Unique ID: " + deviceId);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
