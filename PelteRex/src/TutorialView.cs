/*
 * Serializable bundle of scene references for the tutorial UI. It covers the canvas, dark overlay
 * and lock screen, the dialog box with its right-to-left text fields and next button, the
 * character image, the highlight container, lists of dialog and character position anchors, and
 * audio clips.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;

/// <summary>
/// Manages serialized references for tutorial UI components.
/// </summary>
[System.Serializable]
public class TutorialView
{
    [Header("Main")]
    public GameObject tutorialCanvas;
    public CanvasGroup darkOverlayGroup;
    public GameObject lockScreen;
    
    [Header("Dialog Box")]
    public GameObject dialogBox;
    public RectTransform dialogBoxRect;
    public CanvasGroup dialogBoxGroup;
    public RTLTextMeshPro characterNameText;
    public RTLTextMeshPro dialogText;
    public Button nextButton;
    
    [Header("Character")]
    public Image characterImage;
    public RectTransform characterImageRect;
    
    [Header("Highlight")]
    public CanvasGroup highlightContainerGroup;
    public RectTransform highlightParent;

    [Header("Positions")]
    public List<RectTransform> dialogBoxPositions = new();
    public List<RectTransform> characterImagePositions = new();
    
    [Header("Audio")]
    public AudioSource audioSource;
    public AudioClip typingSound;
    public AudioClip popupSound;

    /// <summary>
    /// Only hides the canvas, and skips that step when no canvas is assigned.
    /// </summary>
    public void Initialize()
    {
        if (tutorialCanvas != null)
        {
            tutorialCanvas.SetActive(false);
        }
    }
}
