/*
 * Runs a step-by-step tutorial over the UI. Initialize builds character and tutorial lookups from
 * TutorialConfig into TutorialState. StartTutorial fades in a dark overlay and then shows step 0.
 * NextStep walks the step list until CompleteTutorial fades the overlay out and records completion
 * in PlayerPrefs. Each step can move registered UI elements under a highlight parent with an
 * outline, hook clicks on registered click targets, and animate a dialog box whose text is typed
 * out by a coroutine on the supplied MonoBehaviour. Input from ProcessInput, the next button and
 * click targets all goes through HandleUserInput, which first finishes typing and then advances.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TutorialController
{
    private readonly TutorialConfig config;
    private readonly TutorialView view;
    /// <summary>
    /// Everything that changes during a run lives in state rather than in this class: the current
    /// tutorial and step index, the active and typing flags, and the highlight and click-target
    /// records.
    /// </summary>
    private readonly TutorialState state;
    /// <summary>
    /// Hosts the typing coroutine, since StartCoroutine and StopCoroutine are called on it, so it
    /// must stay active while text is being typed.
    /// </summary>
    private readonly MonoBehaviour coroutineRunner;

    /// <summary>
    /// Handles to running DOTween tweens, kept so that a new animation on the same object can kill
    /// the previous one before it starts.
    /// </summary>
    private Tween dialogBoxPosTween;
    private Tween dialogBoxScaleTween;
    private Tween dialogBoxFadeTween;
    private Tween characterPosTween;
    private Tween highlightFadeTween;
    private Tween overlayFadeTween;

    // True while the overlay fades in before the first step or fades out after completion.
    private bool stepsLocked;

    public TutorialController(TutorialConfig config, TutorialView view, TutorialState state, MonoBehaviour runner)
    {
        this.config = config;
        this.view = view;
        this.state = state;
        this.coroutineRunner = runner;
    }

    /// <summary>
    /// Must run before StartTutorial(string), which looks tutorials up in the database built here.
    /// </summary>
    public void Initialize()
    {
        BuildCharacterDatabase();
        BuildTutorialDatabase();

        if (view.nextButton != null)
        {
            view.nextButton.onClick.AddListener(HandleUserInput);
        }
    }

    /// <summary>
    /// Removes the next-button listener, returns highlighted elements to their original place,
    /// removes Buttons that were added for click targets, and stops tweens without completing them.
    /// </summary>
    public void Cleanup()
    {
        if (view.nextButton != null)
        {
            view.nextButton.onClick.RemoveListener(HandleUserInput);
        }
        ClearClickTargets();
        ClearHighlights();
        KillAllTweens();
    }

    /// <summary>
    /// Input.GetKeyDown is true only in the frame the key goes down, so the owner must call this
    /// once per frame.
    /// </summary>
    public void ProcessInput()
    {
        if (!state.IsActive)
            return;

        // Screen-wide input only advances dialog-only steps; steps with a click target wait for
        // that target, so a stray click elsewhere cannot skip them. A click while the next button
        // is shown is the button's (its onClick advances once), so it is not taken here as well.
        bool nextButtonShown = view.nextButton != null && view.nextButton.gameObject.activeInHierarchy;
        if ((Input.GetKeyDown(KeyCode.Mouse0) && !nextButtonShown) || Input.GetKeyDown(KeyCode.Space))
        {
            if (CanProcessScreenInput())
            {
                HandleUserInput();
            }
        }
    }

    /// <summary>
    /// Example: a step with showDialogBox true and an empty clickObjectName returns true. If
    /// clickObjectName is set to any name, or showDialogBox is false, screen clicks and Space do
    /// nothing.
    /// </summary>
    private bool CanProcessScreenInput()
    {
        var step = state.CurrentStep;
        if (step == null)
            return false;

        return step.showDialogBox && string.IsNullOrEmpty(step.clickObjectName);
    }

    /// <summary>
    /// Input works in two stages: the first press while text is still typing reveals the whole
    /// line, and the next press moves on.
    /// </summary>
    private void HandleUserInput()
    {
        if (!state.IsActive)
            return;

        if (state.IsTyping)
        {
            CompleteTyping();
        }
        else
        {
            NextStep();
        }
    }

    /// <summary>
    /// Each character can be found by characterID and by displayName, so TutorialStep.characterName
    /// may use either. An ID key always overwrites. A display-name key is added only if that string
    /// is not already a key, so if one character has ID "hero" and a later one is displayed as
    /// "hero", the lookup "hero" stays with the first.
    /// </summary>
    private void BuildCharacterDatabase()
    {
        state.CharacterDatabase.Clear();
        foreach (var character in config.characters)
        {
            if (character == null) continue;

            if (!string.IsNullOrEmpty(character.characterID))
                state.CharacterDatabase[character.characterID] = character;

            if (!string.IsNullOrEmpty(character.displayName) && !state.CharacterDatabase.ContainsKey(character.displayName))
                state.CharacterDatabase[character.displayName] = character;
        }
    }

    /// <summary>
    /// Creates one TutorialData per config entry that has a CSV asset and a non-empty ID, and fills
    /// it with ParseCSV. A later entry with the same ID replaces the earlier one.
    /// </summary>
    private void BuildTutorialDatabase()
    {
        state.TutorialDatabase.Clear();
        foreach (var file in config.tutorialFiles)
        {
            if (file.csvFile == null || string.IsNullOrEmpty(file.tutorialID)) continue;

            var tutorial = ScriptableObject.CreateInstance<TutorialData>();
            tutorial.tutorialID = file.tutorialID;
            tutorial.ParseCSV(file.csvFile.text);
            state.TutorialDatabase[file.tutorialID] = tutorial;
        }
    }

    /// <summary>
    /// Completion is checked before the lookup, so an already completed ID returns quietly even if
    /// it is not in the database.
    /// </summary>
    public void StartTutorial(string id)
    {
        if(state.IsActive || IsTutorialCompleted(id))
            return;

        if (!state.TutorialDatabase.TryGetValue(id, out var tutorial))
        {
            SelvoroLog.Error($"[Tutorial] Tutorial '{id}' not found!");
            return;
        }

        StartTutorialInternal(id, tutorial);
    }

    /// <summary>
    /// Marks the tutorial completed as soon as it starts rather than at its end, so it is not shown
    /// again even if it is never finished. The check after StartTutorial confirms the start
    /// actually succeeded.
    /// </summary>
    public void StartTutorialOnceWhenShown(string id)
    {
        if(state.IsActive || IsTutorialCompleted(id))
            return;

        StartTutorial(id);
        if(state.IsActive && state.CurrentTutorialID == id)
        {
            MarkTutorialCompleted(id);
        }
    }

    /// <summary>
    /// Runs a TutorialData passed in directly, bypassing the database. Its tutorialID still keys
    /// the PlayerPrefs completion flag.
    /// </summary>
    public void StartTutorial(TutorialData data)
    {
        if (state.IsActive || data == null) return;

        if(IsTutorialCompleted(data.tutorialID))
            return;

        StartTutorialInternal(data.tutorialID, data);
    }

    /// <summary>
    /// Sets state active before the overlay fade, while stepsLocked keeps NextStep from running
    /// until the fade-in callback shows step 0. A tutorial with no steps logs a warning and leaves
    /// state untouched.
    /// </summary>
    private void StartTutorialInternal(string id, TutorialData tutorial)
    {
        if (tutorial.steps == null || tutorial.steps.Count == 0)
        {
            SelvoroLog.Warning($"[Tutorial] Tutorial '{id}' has no steps.");
            return;
        }

        state.CurrentTutorial = tutorial;
        state.CurrentTutorialID = id;
        state.CurrentStepIndex = 0;
        state.IsActive = true;

        if (view.tutorialCanvas != null)
            view.tutorialCanvas.SetActive(true);

        // The popup sound plays as the overlay starts fading in, before step 0 appears.
        PlayPopupSound();

        stepsLocked = true;
        ShowOverlay(() =>
        {
            stepsLocked = false;
            ShowStep(tutorial.steps[0]);
        });
    }

    /// <summary>
    /// Highlights and click targets are rebuilt for every step, and each Setup call clears the
    /// previous step's ones first.
    /// </summary>
    private void ShowStep(TutorialStep step)
    {
        bool showDialog = step.showDialogBox;
        bool hasClickTarget = !string.IsNullOrEmpty(step.clickObjectName);

        SetupHighlights(step.highlightObjectName);
        SetupClickTargets(step.clickObjectName);

        UpdateUIState(showDialog, hasClickTarget);

        if (showDialog)
        {
            SetupDialog(step);
            PlayPopupSound();
        }
        else
        {
            HideDialogBox();
        }
    }

    /// <summary>
    /// There are three cases. A dialog step without a click target shows the box, lock screen and
    /// next button. A dialog step with a click target shows only the box, so the target's click
    /// advances. A step without dialog hides all three.
    /// </summary>
    private void UpdateUIState(bool showDialog, bool hasClickTarget)
    {
        if (view.dialogBox != null)
            view.dialogBox.SetActive(showDialog);

        if (view.lockScreen != null)
            view.lockScreen.SetActive(showDialog && !hasClickTarget);

        if (view.nextButton != null)
            view.nextButton.gameObject.SetActive(showDialog && !hasClickTarget);
    }

    private void SetupDialog(TutorialStep step)
    {
        AnimateDialogBox(step.dialogBoxPositionID, step.characterImagePositionID);
        SetupCharacter(step);
        StartTyping(step.dialogText);
    }

    /// <summary>
    /// The character image is hidden when the step names no character, when the name is not in
    /// CharacterDatabase, or when GetExpression returns null for expressionID.
    /// </summary>
    private void SetupCharacter(TutorialStep step)
    {
        if (view.characterImage == null)
            return;

        if (string.IsNullOrEmpty(step.characterName))
        {
            view.characterImage.gameObject.SetActive(false);
            return;
        }

        if (!state.CharacterDatabase.TryGetValue(step.characterName, out var character))
        {
            SelvoroLog.Warning($"[Tutorial] Character not found: '{step.characterName}'");
            view.characterImage.gameObject.SetActive(false);
            return;
        }

        if (view.characterNameText != null)
            view.characterNameText.text = character.displayName ?? step.characterName;

        var expression = character.GetExpression(step.expressionID);
        if (expression != null)
        {
            view.characterImage.sprite = expression;
            view.characterImage.gameObject.SetActive(true);
        }
        else
        {
            view.characterImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Public, so other code can advance a step directly, but it is ignored while stepsLocked is
    /// set during overlay fades. The previous step's highlights, click hooks and dialog are torn
    /// down before the index moves.
    /// </summary>
    public void NextStep()
    {
        if (!state.IsActive || state.CurrentTutorial == null || stepsLocked)
            return;

        ClearHighlights();
        ClearClickTargets();
        HideDialogBox();

        state.CurrentStepIndex++;

        // With 3 steps, a call made on index 2 raises the index to 3, which equals Count, so the
        // tutorial completes instead of showing a step.
        if (state.CurrentStepIndex >= state.CurrentTutorial.steps.Count)
        {
            CompleteTutorial();
        }
        else
        {
            ShowStep(state.CurrentTutorial.steps[state.CurrentStepIndex]);
        }
    }

    /// <summary>
    /// Completion is written to PlayerPrefs at once, but IsActive stays true until the 0.5 s
    /// fade-out ends, so StartTutorial calls in that window are ignored. KillAllTweens runs before
    /// HideOverlay, so a fade-in that is still running is killed and its step-showing callback
    /// never fires.
    /// </summary>
    private void CompleteTutorial()
    {
        ClearHighlights();
        ClearClickTargets();
        HideDialogBox();
        KillAllTweens();

        stepsLocked = true;
        MarkTutorialCompleted(state.CurrentTutorialID);

        HideOverlay(() =>
        {
            if (view.tutorialCanvas != null)
                view.tutorialCanvas.SetActive(false);

            state.IsActive = false;
            state.CurrentTutorial = null;
        });

        PlayPopupSound();
    }

    /// <summary>
    /// Skipping goes through the same completion path, so a skipped tutorial is also recorded as
    /// completed.
    /// </summary>
    public void SkipTutorial()
    {
        if (!state.IsActive)
            return;

        CompleteTutorial();        
    }

    /// <summary>
    /// Clears flags only for tutorials listed in config.tutorialFiles. A TutorialData started
    /// directly with an ID not in that list keeps its flag.
    /// </summary>
    public void ClearData()
    {
        foreach (var file in config.tutorialFiles)
        {
            PlayerPrefs.DeleteKey($"Tutorial_{file.tutorialID}_Completed");
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A missing key reads as 0, so a tutorial that was never marked counts as not completed.
    /// </summary>
    public bool IsTutorialCompleted(string tutorialID)
    {
        return PlayerPrefs.GetInt($"Tutorial_{tutorialID}_Completed", 0) == 1;
    }

    private void MarkTutorialCompleted(string tutorialID)
    {
        // PlayerPrefs.Save writes the flag to disk immediately instead of waiting for the
        // application to quit.
        PlayerPrefs.SetInt($"Tutorial_{tutorialID}_Completed", 1);
        PlayerPrefs.Save();
    }

    #region Highlights

    /// <summary>
    /// Each RectTransform registered under targetID is recorded with its parent, sibling index and
    /// layout values. It is then reparented under view.highlightParent at the same world position
    /// and given an Outline and a HighlightPulse. ClearHighlights uses the record to put it back.
    /// </summary>
    private void SetupHighlights(string targetID)
    {
        ClearHighlights();

        if (string.IsNullOrEmpty(targetID))
            return;

        var targets = TutorialTargetRegistry.GetHighlightTargets(targetID);
        if (targets == null || targets.Count == 0)
        {
            SelvoroLog.Warning($"[Tutorial] No highlight targets found for: '{targetID}'");
            return;
        }

        foreach (var rect in targets)
        {
            if (rect == null) continue;

            var info = new TutorialState.HighlightInfo
            {
                Rect = rect,
                OriginalParent = rect.parent,
                SiblingIndex = rect.GetSiblingIndex(),
                LocalPosition = rect.localPosition,
                LocalScale = rect.localScale,
                AnchorMin = rect.anchorMin,
                AnchorMax = rect.anchorMax,
                Pivot = rect.pivot,
                SizeDelta = rect.sizeDelta
            };

            // The world position is read before SetParent and applied again afterwards, so the
            // element stays at the same place on screen under its new parent.
            Vector3 worldPos = rect.position;

            rect.SetParent(view.highlightParent);
            rect.position = worldPos;

            info.Outline = rect.gameObject.AddComponent<Outline>();
            info.Outline.effectColor = config.highLightColor;
            // The outline is offset 4 units in both x and y.
            info.Outline.effectDistance = Vector2.one * 4f;

            info.Pulse = rect.gameObject.AddComponent<HighlightPulse>();

            state.CurrentHighlights.Add(info);
        }

        ShowHighlights();
    }

    /// <summary>
    /// Restores each element from its HighlightInfo: parent and sibling index first, then the local
    /// position, scale, anchors, pivot and sizeDelta captured before the move. Records whose
    /// RectTransform has been destroyed are skipped, and all records are dropped by the Clear.
    /// </summary>
    private void ClearHighlights()
    {
        foreach (var info in state.CurrentHighlights)
        {
            if (info.Rect == null) continue;

            if (info.Outline != null) Object.Destroy(info.Outline);
            if (info.Pulse != null) Object.Destroy(info.Pulse);

            info.Rect.SetParent(info.OriginalParent);
            info.Rect.SetSiblingIndex(info.SiblingIndex);
            info.Rect.localPosition = info.LocalPosition;
            info.Rect.localScale = info.LocalScale;

            info.Rect.anchorMin = info.AnchorMin;
            info.Rect.anchorMax = info.AnchorMax;
            info.Rect.pivot = info.Pivot;
            info.Rect.sizeDelta = info.SizeDelta;
        }

        state.CurrentHighlights.Clear();
        HideHighlights();
    }

    #endregion

    #region Click Targets

    /// <summary>
    /// Hooks OnClickTargetClicked onto a Button on each registered target. A Button is added when
    /// the object has none, and the record is flagged so that only added Buttons are destroyed
    /// later.
    /// </summary>
    private void SetupClickTargets(string targetID)
    {
        ClearClickTargets();

        if(string.IsNullOrEmpty(targetID))
            return;

        var targets = TutorialTargetRegistry.GetClickTargets(targetID);
        if (targets == null || targets.Count == 0)
        {
            SelvoroLog.Warning($"[Tutorial] No click targets found for: '{targetID}'");
            return;
        }

        foreach (var target in targets)
        {
            if(target == null) continue;

            var info = new TutorialState.ClickTargetInfo();
            var button = target.GetComponent<Button>();

            if (button == null)
            {
                button = target.gameObject.AddComponent<Button>();
                info.WasButtonAdded = true;
            }

            info.Button = button;
            // The delegate is stored so that ClearClickTargets removes exactly this listener and
            // leaves the target's own listeners in place.
            info.ClickAction = OnClickTargetClicked;
            button.onClick.AddListener(info.ClickAction);

            state.CurrentClickTargets.Add(info);
        }
    }

    /// <summary>
    /// Buttons that existed beforehand stay on their objects and keep working; only the tutorial
    /// listener is taken off them.
    /// </summary>
    private void ClearClickTargets()
    {
        foreach (var info in state.CurrentClickTargets)
        {
            if (info.Button != null)
            {
                info.Button.onClick.RemoveListener(info.ClickAction);

                if (info.WasButtonAdded)
                    Object.Destroy(info.Button);
            }
        }

        state.CurrentClickTargets.Clear();
    }

    /// <summary>
    /// Clicks on a target follow the same typing-then-advance rule as the next button.
    /// </summary>
    private void OnClickTargetClicked()
    {
        if (!state.IsActive)
            return;

        HandleUserInput();
    }

    #endregion

    #region Typing

    /// <summary>
    /// Any previous typing coroutine is stopped first, so two routines never write
    /// maxVisibleCharacters at the same time.
    /// </summary>
    private void StartTyping(string text)
    {
        if (state.TypingCoroutine != null)
            coroutineRunner.StopCoroutine(state.TypingCoroutine);

        state.TypingCoroutine = coroutineRunner.StartCoroutine(TypingRoutine(text));
    }

    /// <summary>
    /// Sets the full text with nothing visible, waits a frame, then forces a mesh update so
    /// textInfo.characterCount counts the new text. Visible characters then rise by one every
    /// config.typingSpeed seconds, with a typing sound on every even count. Example: 5 characters
    /// run the loop for i = 0 to 5, giving six waits and sounds at 0, 2 and 4.
    /// </summary>
    private IEnumerator TypingRoutine(string text)
    {
        state.IsTyping = true;

        if (view.dialogText != null)
        {
            view.dialogText.text = text;
            view.dialogText.maxVisibleCharacters = 0;
        }

        yield return null;

        if (view.dialogText == null || view.dialogText.textInfo == null)
        {
            state.IsTyping = false;
            yield break;
        }

        view.dialogText.ForceMeshUpdate();

        int totalCharacters = view.dialogText.textInfo.characterCount;   

        for (int i = 0; i <= totalCharacters; i++)
        {
            if (view.dialogText != null)
            {
                view.dialogText.maxVisibleCharacters = i;
            }
            
            if (i % 2 == 0)
            {
                PlayTypingSound();
            }

            yield return new WaitForSeconds(config.typingSpeed);
        }

        state.IsTyping = false;
    }

    /// <summary>
    /// Stops the coroutine and shows every character at once. The mesh update makes characterCount
    /// valid even when this runs right after the text was set.
    /// </summary>
    private void CompleteTyping()
    {
        if (state.TypingCoroutine != null)
        {
            coroutineRunner.StopCoroutine(state.TypingCoroutine);
            state.TypingCoroutine = null;
        }

        if (view.dialogText != null)
        {
            view.dialogText.ForceMeshUpdate();
            view.dialogText.maxVisibleCharacters = view.dialogText.textInfo.characterCount;
        }

        state.IsTyping = false;
    }

    #endregion

    #region Overlay

    /// <summary>
    /// Without an overlay group the callback runs at once, so the first step appears without a
    /// fade.
    /// </summary>
    private void ShowOverlay(System.Action onComplete)
    {
        if (view.darkOverlayGroup == null)
        {
            onComplete?.Invoke();
            return;
        }

        view.darkOverlayGroup.gameObject.SetActive(true);
        SafeKillTween(ref overlayFadeTween);

        // Alpha starts at 0 and rises to 1 over 0.5 s. The callback runs from OnComplete, so a
        // killed fade never calls it.
        view.darkOverlayGroup.alpha = 0f;
        overlayFadeTween = view.darkOverlayGroup.DOFade(1f, 0.5f)
            .SetAutoKill(true)
            .OnComplete(() => onComplete?.Invoke());
    }

    private void HideOverlay(System.Action onComplete)
    {
        if (view.darkOverlayGroup == null)
        {
            onComplete?.Invoke();
            return;
        }

        SafeKillTween(ref overlayFadeTween);

        // The overlay object is deactivated only after it has faded to 0.
        overlayFadeTween = view.darkOverlayGroup.DOFade(0f, 0.5f)
            .SetAutoKill(true)
            .OnComplete(() =>
            {
                view.darkOverlayGroup.gameObject.SetActive(false);
                onComplete?.Invoke();
            });
    }

    #endregion

    #region Dialog Box Animation

    /// <summary>
    /// Kills any running dialog and character tweens, then moves both rects over
    /// config.animationDuration toward the anchoredPosition of the marker chosen by ID. At the same
    /// time the box pops from scale 0 to 1 with OutBack and fades from 0 to 1 over 0.6 s.
    /// </summary>
    private void AnimateDialogBox(int dialogBoxPosID, int characterImagePosID)
    {
        if (view.dialogBox == null) return;

        view.dialogBox.SetActive(true);

        SafeKillTween(ref dialogBoxPosTween);
        SafeKillTween(ref dialogBoxScaleTween);
        SafeKillTween(ref dialogBoxFadeTween);
        SafeKillTween(ref characterPosTween);

        if (view.dialogBoxRect != null)
        {
            // An ID outside the list, such as 3 with two positions or -1, or a null entry, makes
            // the target the current position, so the box stays where it is.
            Vector2 targetPos = (dialogBoxPosID >= 0 && dialogBoxPosID < view.dialogBoxPositions.Count && view.dialogBoxPositions[dialogBoxPosID] != null)
                ? view.dialogBoxPositions[dialogBoxPosID].anchoredPosition
                : view.dialogBoxRect.anchoredPosition;

            dialogBoxPosTween = view.dialogBoxRect.DOAnchorPos(targetPos, config.animationDuration, false)
                .SetEase(Ease.OutQuad)
                .SetAutoKill(true);
        }

        if (view.characterImageRect != null)
        {
            Vector2 targetPos = (characterImagePosID >= 0 && characterImagePosID < view.characterImagePositions.Count && view.characterImagePositions[characterImagePosID] != null)
                ? view.characterImagePositions[characterImagePosID].anchoredPosition
                : view.characterImageRect.anchoredPosition;

            characterPosTween = view.characterImageRect.DOAnchorPos(targetPos, config.animationDuration, false)
                .SetEase(Ease.OutQuad)
                .SetAutoKill(true);
        }

        if (view.dialogBox.transform != null)
        {
            view.dialogBox.transform.localScale = Vector3.zero;
            dialogBoxScaleTween = view.dialogBox.transform.DOScale(Vector3.one, 0.6f)
                .SetEase(Ease.OutBack)
                .SetAutoKill(true);
        }

        if (view.dialogBoxGroup != null)
        {
            view.dialogBoxGroup.alpha = 0f;
            dialogBoxFadeTween = view.dialogBoxGroup.DOFade(1f, 0.6f)
                .SetEase(Ease.Linear)
                .SetAutoKill(true);
        }
    }

    /// <summary>
    /// Hides the box instantly by setting scale and alpha to zero without deactivating it;
    /// UpdateUIState controls whether it is active.
    /// </summary>
    private void HideDialogBox()
    {
        if (view.dialogBox != null && view.dialogBox.transform != null)
        {
            view.dialogBox.transform.localScale = Vector3.zero;
        }

        if (view.dialogBoxGroup != null)
        {
            view.dialogBoxGroup.alpha = 0f;
        }
    }

    #endregion

    #region Highlight Animation

    /// <summary>
    /// The container fades from 0 to 1 each time a step sets up highlights.
    /// </summary>
    private void ShowHighlights()
    {
        if (view.highlightContainerGroup == null) return;

        SafeKillTween(ref highlightFadeTween);

        view.highlightContainerGroup.alpha = 0f;
        view.highlightContainerGroup.gameObject.SetActive(true);

        highlightFadeTween = view.highlightContainerGroup.DOFade(1f, config.animationDuration)
            .SetAutoKill(true);
    }

    /// <summary>
    /// Fades the container out without deactivating it.
    /// </summary>
    private void HideHighlights()
    {
        if (view.highlightContainerGroup == null)
            return;

        SafeKillTween(ref highlightFadeTween);

        highlightFadeTween = view.highlightContainerGroup.DOFade(0f, config.animationDuration)
            .SetAutoKill(true);
    }

    #endregion

    #region Tween Helpers

    /// <summary>
    /// Kill(false) stops a tween without jumping to its end or running OnComplete. The reference is
    /// cleared even if the tween had already finished.
    /// </summary>
    private void SafeKillTween(ref Tween tween)
    {
        if (tween != null && tween.IsActive())
        {
            tween.Kill(false);
        }
        tween = null;
    }

    private void KillDialogTweens()
    {
        SafeKillTween(ref dialogBoxPosTween);
        SafeKillTween(ref dialogBoxScaleTween);
        SafeKillTween(ref dialogBoxFadeTween);
        SafeKillTween(ref characterPosTween);
    }

    private void KillAllTweens()
    {
        KillDialogTweens();
        SafeKillTween(ref highlightFadeTween);
        SafeKillTween(ref overlayFadeTween);
    }

    #endregion

    #region Sound

    /// <summary>
    /// Plays at half volume. PlayOneShot lets several typing sounds overlap on the same
    /// AudioSource.
    /// </summary>
    private void PlayTypingSound()
    {
        if (view.audioSource != null && view.typingSound != null)
        {
            view.audioSource.PlayOneShot(view.typingSound, 0.5f);
        }
    }

    private void PlayPopupSound()
    {
        if (view.audioSource != null && view.popupSound != null)
        {
            view.audioSource.PlayOneShot(view.popupSound);
        }
    }

    #endregion
}


/// <summary>
/// characterName matches a characterID or a displayName, and expressionID is passed to
/// GetExpression. The two position IDs index the view's position lists and fall back to the current
/// position when out of range.
/// </summary>
[System.Serializable]
public class TutorialStep
{
    public string characterName;
    public string dialogText;
    public string highlightObjectName;
    public string clickObjectName;
    public int expressionID;
    public int dialogBoxPositionID;
    public int characterImagePositionID;
    /// <summary>
    /// False gives a step with no dialog, no lock screen and no next button, which screen clicks
    /// and Space never advance.
    /// </summary>
    public bool showDialogBox = true;
}


/// <summary>
/// Static lookup from target ID to UI elements, so entries stay until they are unregistered or
/// Clear is called. Register ignores duplicates, Unregister drops an ID once its list is empty, and
/// Get returns the stored list itself or null, never an empty list.
/// </summary>
public static class TutorialTargetRegistry
{
    private static readonly Dictionary<string, List<RectTransform>> highlightTargets = new Dictionary<string, List<RectTransform>>();
    private static readonly Dictionary<string, List<TutorialClickTarget>> clickTargets = new Dictionary<string, List<TutorialClickTarget>>();

    #region Highlight Targets

    public static void RegisterHighlightTarget(TutorialHighlightTarget target)
    {
        if (target == null || string.IsNullOrEmpty(target.targetID)) return;

        // Highlight targets are stored as their RectTransform, and a target without one is
        // ignored.
        var rect = target.GetComponent<RectTransform>();
        if (rect == null) return;

        if (!highlightTargets.ContainsKey(target.targetID))
            highlightTargets[target.targetID] = new List<RectTransform>();

        if (!highlightTargets[target.targetID].Contains(rect))
            highlightTargets[target.targetID].Add(rect);
    }

    /// <summary>
    /// Looks the target up by its current targetID, so that ID must not change between Register and
    /// Unregister.
    /// </summary>
    public static void UnregisterHighlightTarget(TutorialHighlightTarget target)
    {
        if (target == null || string.IsNullOrEmpty(target.targetID)) return;

        var rect = target.GetComponent<RectTransform>();
        if (rect != null && highlightTargets.TryGetValue(target.targetID, out var list))
        {
            list.Remove(rect);
            if (list.Count == 0)
                highlightTargets.Remove(target.targetID);
        }
    }

    public static List<RectTransform> GetHighlightTargets(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        return highlightTargets.TryGetValue(id, out var list) ? list : null;
    }

    #endregion

    #region Click Targets

    public static void RegisterClickTarget(TutorialClickTarget target)
    {
        if (target == null || string.IsNullOrEmpty(target.targetID)) return;

        if (!clickTargets.ContainsKey(target.targetID))
            clickTargets[target.targetID] = new List<TutorialClickTarget>();

        if (!clickTargets[target.targetID].Contains(target))
            clickTargets[target.targetID].Add(target);
    }

    public static void UnregisterClickTarget(TutorialClickTarget target)
    {
        if (target == null || string.IsNullOrEmpty(target.targetID)) return;

        if (clickTargets.TryGetValue(target.targetID, out var list))
        {
            list.Remove(target);
            if (list.Count == 0)
                clickTargets.Remove(target.targetID);
        }
    }

    public static List<TutorialClickTarget> GetClickTargets(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        return clickTargets.TryGetValue(id, out var list) ? list : null;
    }

    #endregion

    public static void Clear()
    {
        highlightTargets.Clear();
        clickTargets.Clear();
    }
}
