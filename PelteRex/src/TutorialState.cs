/*
 * Mutable runtime state shared by the tutorial manager and controller. It holds the running
 * tutorial and step index, typing flags, lookup tables of characters and tutorials by ID, and
 * records of what the current step highlighted or hooked up for clicks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runtime state for the tutorial system.
/// </summary>
public class TutorialState
{
    // Tutorial state
    public TutorialData CurrentTutorial { get; set; }
    public string CurrentTutorialID { get; set; }
    /// <summary>
    /// CurrentStep gives null once this reaches the step count or when no tutorial is set. The
    /// index must stay non-negative, or the list access throws.
    /// </summary>
    public int CurrentStepIndex { get; set; }
    public bool IsTyping { get; set; }
    public bool IsActive { get; set; }
    public Coroutine TypingCoroutine { get; set; }

    // Database
    public Dictionary<string, CharacterData> CharacterDatabase { get; } = new();
    public Dictionary<string, TutorialData> TutorialDatabase { get; } = new();

    // Targets and highlights
    public List<HighlightInfo> CurrentHighlights { get; } = new();
    public List<ClickTargetInfo> CurrentClickTargets { get; } = new();

    // Computed properties
    public TutorialStep CurrentStep =>
        CurrentTutorial != null && CurrentStepIndex < CurrentTutorial.steps.Count
            ? CurrentTutorial.steps[CurrentStepIndex]
            : null;

    /// <summary>
    /// Snapshot of a highlighted rect's parent, sibling index, position, scale and layout values,
    /// enough to put it back exactly, plus the Outline and HighlightPulse attached to it.
    /// </summary>
    public class HighlightInfo
    {
        public RectTransform Rect;
        public Transform OriginalParent;
        public int SiblingIndex;
        public Vector3 LocalPosition;
        public Vector3 LocalScale;
        public Vector2 AnchorMin, AnchorMax, Pivot, SizeDelta;
        public Outline Outline;
        public HighlightPulse Pulse;
    }

    public class ClickTargetInfo
    {
        public Button Button;
        public UnityEngine.Events.UnityAction ClickAction;
        public bool WasButtonAdded;
    }
}
