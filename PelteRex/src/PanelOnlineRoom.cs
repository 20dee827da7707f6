/*
 * A Unity component whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class PanelOnlineRoom : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
