/*
 * Recolors the Image on this GameObject every frame according to its fillAmount. Below 0.5 it gets
 * the 180,250,0 color, and from 0.5 up to 0.8 it gets 220,115,0. From 0.8 upward the color changes
 * only when the value is above 1. For example, a fill of 0.65 gives 220,115,0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarColorControll : MonoBehaviour
{
    Image ProgressBarImage;
    private void Start()
    {
        ProgressBarImage = gameObject.GetComponent<Image>();
    }

    private void Update()
    {
        if (ProgressBarImage != null)
        {
            float progressValue = ProgressBarImage.fillAmount;
            if (progressValue >= 0.8f)
            {
                if (progressValue > 1)
                    ProgressBarImage.color = new Color32(51, 201, 0, 255);
            }
            else if (progressValue >= 0.5f)
            {
                ProgressBarImage.color = new Color32(220, 115, 0, 255);
            }
            else
            {
                ProgressBarImage.color = new Color32(180, 250, 0, 255);
            }
        }
    }
}
