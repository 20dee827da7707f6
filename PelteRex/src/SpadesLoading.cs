/*
 * Has empty Start and Update methods, so the component has no behaviour.
 */
using UnityEngine;
public class SpadesLoading : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {

    }
}
