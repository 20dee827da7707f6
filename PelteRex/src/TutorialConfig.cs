/*
 * Serializable tutorial settings: the character assets, a CSV asset per tutorial ID, a highlight
 * color, a typing speed and an animation duration.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Configuration for the tutorial system.
/// </summary>
[System.Serializable]
public class TutorialConfig
{
    [System.Serializable]
    public class TutorialFile
    {
        public string tutorialID;
        public TextAsset csvFile;
    }

    public List<CharacterData> characters = new();
    public List<TutorialFile> tutorialFiles = new();
    public Color highLightColor = Color.yellow;
    public float typingSpeed = 0.05f;
    public float animationDuration = 0.3f;
}
