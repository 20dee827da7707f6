/*
 * Fades a set of UI Images in from transparent to opaque each time the object is enabled, and the
 * attribute makes this run in edit mode too. When the serialized array is null or empty, it is
 * filled with every child Image, inactive ones included.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CrossFadeOnEnable : MonoBehaviour
{
    public Image[] image;
    void Awake()
    {    
        if (image == null)
        {
            image = GetComponentsInChildren<Image>(true);
        }
        else if (image.Length == 0)
        {
            image = GetComponentsInChildren<Image>(true);
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        if (image == null)
        {
            image = GetComponentsInChildren<Image>(true);
        }
        else if (image.Length == 0)
        {
            image = GetComponentsInChildren<Image>(true);
        }
    }
    void OnEnable()
    {
        if (image == null)
        {
            image = GetComponentsInChildren<Image>(true);
        }
        else if (image.Length == 0)
        {
            image = GetComponentsInChildren<Image>(true);
        }
        else
        {
            // If an enable has to fill the array, it skips the fade. Awake normally fills the
            // array before the first OnEnable, so the fade still runs then.
            for (int i = 0; i < image.Length; i++)
            {
                // This call snaps alpha to 0 at once. The next one fades it to 1 over 2 seconds,
                // ignoring time scale.
                image[i].CrossFadeAlpha(0, 0f, true);
                image[i].CrossFadeAlpha(1, 2f, true);
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
    }
}
