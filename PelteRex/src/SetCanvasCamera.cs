/*
 * Keeps the attached Canvas tied to a camera. In every frame where its worldCamera is empty, it
 * switches the canvas to ScreenSpaceCamera, applies sortingOrder and assigns Camera.main when one
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetCanvasCamera : MonoBehaviour
{
    public Canvas canvas;
    public int sortingOrder = 1;
    
    
    void OnEnable()
    {
        canvas = gameObject.GetComponent<Canvas>();
        if (canvas == null)
        {
            SelvoroLog.Error("Canvas component not found!");
            return;
        }
    }

    void Update()
    {
        // چک کردن خودکار در هر فریم
        if (canvas.worldCamera == null)
        {
            SelvoroLog.Log("Canvas camera is not set. Setting up automatically...");
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.sortingOrder = sortingOrder;
            // If there is no main camera yet, nothing is assigned and the same check runs again
            // next frame.
            Camera mainCamera = Camera.main;
            if (mainCamera != null)
            {
                canvas.worldCamera = mainCamera;
                SelvoroLog.Log("Canvas camera set to: " + mainCamera.name);
            }
        }
    }
    
}
