using UnityEngine;

/// <summary>
/// Holds no behaviour yet; the Unity message methods are empty.
/// </summary>
public class BaseRoom : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
