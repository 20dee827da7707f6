/*
 * Exercises a PopupManager and the PopupSoundManager singleton through scripted scenarios for
 * banners, dialogs, loading, notifications, toasts, pooling and sounds, started from the
 * component's context menu. Most tests hand a built request to the manager and record a pass once
 * the call returns, leaving the visible result to be judged by eye; a few coroutines inspect
 * manager state or count active LoadingPopup objects and can record failures. The tests share the
 * popupManager reference, found in Start when unassigned, and the counters that LogSuccess and
 * LogFailure raise and LogTestSummary prints. Suite runners call tests back to back, and
 * RunAllTests chains the suites with timed cleanups, so test order and wait lengths decide what is
 * still on screen when the next test starts.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Every public method marked with ContextMenu can be run on its own from the component's menu, and
/// the Run methods group them by popup type. Tests that need waits run as coroutines on this
/// component, so they keep running after the menu call returns and stop if the component is
/// disabled or destroyed. Beyond the inspector fields, the only state the tests share is the pair
/// of counters.
/// </summary>
public class PopupTestManager : MonoBehaviour
{
    /// <summary>
    /// The one sprite used by every banner test. When it is null, RunBannerTestsRoutine skips the
    /// whole banner suite, but the single banner menu items still pass it straight to ShowBanner.
    /// </summary>
    [Header("Banner Test")]
    [SerializeField] private Sprite testBannerImage;

    [Header("References")]
    [SerializeField] private PopupManager popupManager;
    /// <summary>
    /// Optional. When assigned, Start hands it to the PopupSoundManager singleton; when left empty,
    /// the sound manager keeps whatever config it already has.
    /// </summary>
    [SerializeField] private PopupSoundConfig soundConfig;
    
    [Header("Test Settings")]
    [SerializeField] private bool enableDetailedLogs = true;
    
    /// <summary>
    /// Raised by every LogSuccess call and reset only at the start of RunAllTestsRoutine, so
    /// between full runs it keeps adding across single menu tests.
    /// </summary>
    private int testsPassed = 0;
    /// <summary>
    /// Raised by every LogFailure call, with the same reset rule as the pass counter.
    /// </summary>
    private int testsFailed = 0;

    #region Test Banner
    [ContextMenu("Test Banner/Basic")]
    public void TestBannerBasic()
    {
        Log("Testing basic banner...");
        // Uses the overload that takes a sprite and a click callback; the callback only writes a
        // log line, so a click is confirmed only by reading the log.
        popupManager.ShowBanner(testBannerImage, () =>
        {
            Log("Banner clicked!");
        });
        // Passes once the call returns; nothing here checks what is shown on screen.
        LogSuccess("Banner Basic");
    }

    [ContextMenu("Test Banner/With Request")]
    public void TestBannerWithRequest()
    {
        Log("Testing banner with request + OnClose...");
        // Builder form: Create starts the builder, WithOnClick and WithOnClose attach the two
        // callbacks, CloseAfterClick(true) sets the close-on-click option, and Build produces the
        // request. The OnClose log line lets a maintainer see that closing was reported after the
        // click.
        BannerRequest request = BannerRequest.Create(testBannerImage)
            .WithOnClick(() => Log("Banner action invoked"))
            .WithOnClose(() => Log("Banner closed"))
            .CloseAfterClick(true)
            .Build();
        popupManager.ShowBanner(request);
        LogSuccess("Banner With Request");
    }

    [ContextMenu("Test Banner/Queue")]
    public void TestBannerQueue()
    {
        Log("Testing banner queue (shown one at a time)...");
        // All three banners use the same sprite and are requested in the same frame, so they
        // differ only in the click message each one logs.
        popupManager.ShowBanner(testBannerImage, () => Log("Banner 1 clicked"));
        popupManager.ShowBanner(testBannerImage, () => Log("Banner 2 clicked"));
        popupManager.ShowBanner(testBannerImage, () => Log("Banner 3 clicked"));
        // The first banner is shown at once and the other two wait in the queue, so the expected
        // count is 2; any banner already showing or queued before this call will change that
        // number.
        if (popupManager.BannerQueueCount == 2)
        {
            LogSuccess("Banner Queue (2 queued, 1 shown)");
        }
        else
        {
            LogFailure("Banner Queue", $"Expected 2 queued, got {popupManager.BannerQueueCount}");
        }
    }

    [ContextMenu("Test Banner/Priority")]
    public void TestBannerPriority()
    {
        Log("Testing banner priority ordering...");
        // Uses the constructor with Set calls instead of the Create and Build chain; both forms
        // produce a BannerRequest. The Low banner is submitted first and the Critical one second,
        // so Critical appearing first shows that priority outranks submission order.
        popupManager.ShowBanner(new BannerRequest(testBannerImage)
            .SetOnClick(() => Log("Low banner"))
            .SetPriority(PopupPriority.Low));
        popupManager.ShowBanner(new BannerRequest(testBannerImage)
            .SetOnClick(() => Log("Critical banner"))
            .SetPriority(PopupPriority.Critical));
        // Passes without checking anything; the order has to be confirmed by clicking.
        LogSuccess("Banner Priority (check click order: Critical before Low)");
    }

    [ContextMenu("Test Banner/Mutual Exclusion With Dialog")]
    public void TestBannerDialogExclusion()
    {
        Log("Testing banner/dialog mutual exclusion...");
        // The method returns at once and the pass or fail line appears later, written by the
        // coroutine once its waits are over.
        StartCoroutine(BannerDialogExclusionSequence());
    }

    private IEnumerator BannerDialogExclusionSequence()
    {
        // Clears everything and waits 0.7 seconds so no earlier dialog or banner affects the
        // active-state checks that follow.
        popupManager.HideAllPopups();
        yield return new WaitForSeconds(0.7f);

        // The alert's OK button is given a null callback, since only the presence of an open
        // dialog matters for this check.
        popupManager.ShowAlert("Dialog", "A dialog is showing", "OK", null);
        // Waits 0.4 seconds so the dialog is active before the banner is requested.
        yield return new WaitForSeconds(0.4f);

        // Requested 0.4 seconds after the alert, while that dialog should be open.
        popupManager.ShowBanner(testBannerImage, () => Log("Banner clicked"));
        // The 0.2 second wait gives the manager a moment to either show the banner or keep it
        // queued before both flags are read.
        yield return new WaitForSeconds(0.2f);
        // A banner requested while a dialog is open must stay queued and not show.
        if (!popupManager.HasActiveBanner() && popupManager.HasActiveDialog())
        {
            Log("Banner correctly queued while dialog is active. Closing dialog...");
        }
        else
        {
            LogFailure("Banner/Dialog Exclusion", "Banner should be queued while a dialog is active");
            popupManager.HideAllPopups();
            // Stops after a failure so the check below does not record a second failure for the
            // same cause.
            yield break;
        }

        // Closing the dialog is what should release the queued banner; the result is read only
        // after the wait below.
        popupManager.CloseCurrentDialog();
        // Waits 0.8 seconds so the dialog finishes closing and the queued banner has time to
        // appear.
        yield return new WaitForSeconds(0.8f);

        if (popupManager.HasActiveBanner() && !popupManager.HasActiveDialog())
        {
            LogSuccess("Banner/Dialog Mutual Exclusion");
        }
        else
        {
            LogFailure("Banner/Dialog Exclusion",
                $"After closing dialog, banner should show (banner={popupManager.HasActiveBanner()}, dialog={popupManager.HasActiveDialog()})");
        }
        // Closes the banner in both the pass and fail cases so it does not carry over into later
        // tests.
        popupManager.CloseCurrentBanner();
    }

    [ContextMenu("Test Banner/Run Banner Tests")]
    public void RunBannerTests()
    {
        // Runs the suite as a coroutine because its checks depend on waits; RunAllTestsRoutine
        // yields on RunBannerTestsRoutine directly instead of going through this method.
        StartCoroutine(RunBannerTestsRoutine());
    }

    private IEnumerator RunBannerTestsRoutine()
    {
        Log("========== Running Banner Tests ==========");

        // With no sprite assigned, the whole suite is skipped without recording a pass or a
        // failure.
        if (testBannerImage == null)
        {
            Log("Banner tests skipped: assign 'Test Banner Image' on PopupTestManager and a Banner prefab on PopupManager's PopupContext first.");
            Log("========== Banner Tests Complete ==========");
            yield break;
        }

        // The 0.7 second wait after HideAllPopups matches CleanupBetweenSuites, giving hide
        // transitions time to finish before the queue count is read.
        popupManager.HideAllPopups();
        yield return new WaitForSeconds(0.7f);

        // TestBannerQueue checks the count straight away, so the screen has to be empty first; the
        // HideAllPopups after it clears the queued banners.
        TestBannerQueue();
        popupManager.HideAllPopups();
        yield return new WaitForSeconds(0.7f);

        // Yielding on the started coroutine holds the suite until the exclusion sequence ends,
        // including when it stops early after a failure, so the completion line is written only
        // after its result.
        yield return StartCoroutine(BannerDialogExclusionSequence());

        Log("========== Banner Tests Complete ==========");
    }
    #endregion

    #region Test Dialog - Individual Tests
    
    [ContextMenu("Test Dialog/1 Button Purple (Default)")]
    public void TestDialog1ButtonPurple()
    {
        Log("Testing 1-button dialog with Purple style...");
        // AddButton takes the label, the style, the click callback and a flag that
        // TestDialogCloseOnClickFalse sets to false for a button meant to keep the dialog open;
        // here it is true. The single-button tests that follow differ only in title, message,
        // label and style.
        DialogRequest dialog = DialogRequest.Create("Single Button", "This dialog has one Purple button")
            .AddButton("OK", DialogButtonStyle.Purple, () => { Log("Purple button clicked"); }, true)
            .Build();
        // Shown straight away; the pass is recorded right after, without checking that the dialog
        // appeared or what colour its button has.
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 1 Button Purple");
    }
    
    [ContextMenu("Test Dialog/1 Button Green")]
    public void TestDialog1ButtonGreen()
    {
        Log("Testing 1-button dialog with Green style...");
        DialogRequest dialog = DialogRequest.Create("Success", "Operation completed successfully!")
            .AddButton("Great!", DialogButtonStyle.Green, () => { Log("Green button clicked"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 1 Button Green");
    }
    
    [ContextMenu("Test Dialog/1 Button Red")]
    public void TestDialog1ButtonRed()
    {
        Log("Testing 1-button dialog with Red style...");
        DialogRequest dialog = DialogRequest.Create("Error", "Something went wrong!")
            .AddButton("Close", DialogButtonStyle.Red, () => { Log("Red button clicked"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 1 Button Red");
    }
    
    [ContextMenu("Test Dialog/1 Button Blue")]
    public void TestDialog1ButtonBlue()
    {
        Log("Testing 1-button dialog with Blue style...");
        DialogRequest dialog = DialogRequest.Create("Information", "This is an informational message")
            .AddButton("Got it", DialogButtonStyle.Blue, () => { Log("Blue button clicked"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 1 Button Blue");
    }
    
    [ContextMenu("Test Dialog/1 Button Yellow")]
    public void TestDialog1ButtonYellow()
    {
        Log("Testing 1-button dialog with Yellow style...");
        DialogRequest dialog = DialogRequest.Create("Warning", "Please proceed with caution")
            .AddButton("Understood", DialogButtonStyle.Yellow, () => { Log("Yellow button clicked"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Test Dialog/Button Yellow");
    }
    
    [ContextMenu("Test Dialog/1 Button Orange")]
    public void TestDialog1ButtonOrange()
    {
        Log("Test Dialog/1-button dialog with Orange style...");
        DialogRequest dialog = DialogRequest.Create("Attention", "This requires your attention")
            .AddButton("Okay", DialogButtonStyle.Orange, () => { Log("Orange button clicked"); }, true)                                              
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 1 Button Orange");
    }
    
    [ContextMenu("Test Dialog/All 7 Styles Sequential")]
    public void TestDialogAll7Styles()
    {
        Log("Testing all 7 button styles sequentially...");
        StartCoroutine(ShowAll7StylesRoutine());
    }
    
    private IEnumerator ShowAll7StylesRoutine()
    {
        // Seven styles, six colours plus Disable, which TestDialogDisabledButton uses for a button
        // whose callback is expected not to run.
        DialogButtonStyle[] styles = new DialogButtonStyle[]
        {
            DialogButtonStyle.Purple,
            DialogButtonStyle.Green,
            DialogButtonStyle.Red,
            DialogButtonStyle.Blue,
            DialogButtonStyle.Yellow,
            DialogButtonStyle.Orange,
            DialogButtonStyle.Disable
        };
        
        foreach (var style in styles)
        {
            DialogRequest dialog = DialogRequest.Create($"Style: {style}", $"This button uses {style} style")
                .AddButton($"{style} Button", style, () => { Log($"{style} clicked"); }, true)
                .Build();
            popupManager.ShowDialog(dialog);
            // Each dialog is shown 2 seconds after the previous one, whether or not the previous
            // one has been closed, so later ones may end up queued.
            yield return new WaitForSeconds(2f);
        }
        
        // Reached after seven 2 second waits, about 14 seconds after the menu call, and recorded
        // whatever the dialogs did.
        LogSuccess("Dialog All 7 Styles");
    }
    
    #endregion
    
    #region Test Dialog - Multiple Buttons
    
    [ContextMenu("Test Dialog/2 Buttons (Green/Red)")]
    public void TestDialog2ButtonsGreenRed()
    {
        Log("Testing 2-button dialog (Green/Red)...");
        // Both buttons close the dialog, so one click on either ends the test and logs which of
        // the two was chosen.
        DialogRequest dialog = DialogRequest.Create("Confirm Action", "Do you want to proceed?")
            .AddButton("Yes", DialogButtonStyle.Green, () => { Log("Confirmed with Green"); }, true)
            .AddButton("No", DialogButtonStyle.Red, () => { Log("Cancelled with Red"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 2 Buttons Green/Red");
    }
    
    [ContextMenu("Test Dialog/2 Buttons (Purple/Red)")]
    public void TestDialog2ButtonsPurpleRed()
    {
        Log("Testing 2-button dialog (Purple/Red)...");
        DialogRequest dialog = DialogRequest.Create("Continue?", "Are you sure you want to continue?")
            .AddButton("Continue", DialogButtonStyle.Purple, () => { Log("Continue clicked"); }, true)
            .AddButton("Cancel", DialogButtonStyle.Red, () => { Log("Cancel clicked"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 2 Buttons Purple/Red");
    }
    
    [ContextMenu("Test Dialog/2 Buttons (Blue/Yellow)")]
    public void TestDialog2ButtonsBlueYellow()
    {
        Log("Testing 2-button dialog (Blue/Yellow)...");
        DialogRequest dialog = DialogRequest.Create("Choose Option", "Select your preferred option")
            .AddButton("Option A", DialogButtonStyle.Blue, () => { Log("Option A selected"); }, true)
            .AddButton("Option B", DialogButtonStyle.Yellow, () => { Log("Option B selected"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 2 Buttons Blue/Yellow");
    }
    
    [ContextMenu("Test Dialog/3 Buttons (Yellow/Orange/Blue)")]
    public void TestDialog3ButtonsYellowOrangeBlue()
    {
        Log("Testing 3-button dialog (Yellow/Orange/Blue)...");
        // The buttons are added in the order Yellow, Orange, Blue, and that call order is the
        // order they are handed to the dialog.
        DialogRequest dialog = DialogRequest.Create("Save Changes?", "You have unsaved changes")
            .AddButton("Save", DialogButtonStyle.Yellow, () => { Log("Save clicked"); }, true)
            .AddButton("Don't Save", DialogButtonStyle.Orange, () => { Log("Don't Save clicked"); }, true)
            .AddButton("Cancel", DialogButtonStyle.Blue, () => { Log("Cancel clicked"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 3 Buttons Yellow/Orange/Blue");
    }
    
    [ContextMenu("Test Dialog/3 Buttons (Green/Red/Purple)")]
    public void TestDialog3ButtonsGreenRedPurple()
    {
        Log("Testing 3-button dialog (Green/Red/Purple)...");
        // The buttons are added Red, Purple, Green in that order, so the styles in the menu label
        // do not match the order on screen.
        DialogRequest dialog = DialogRequest.Create("Delete Item?", "This action cannot be undone")
            .AddButton("Delete", DialogButtonStyle.Red, () => { Log("Delete clicked"); }, true)
            .AddButton("Archive", DialogButtonStyle.Purple, () => { Log("Archive clicked"); }, true)
            .AddButton("Cancel", DialogButtonStyle.Green, () => { Log("Cancel clicked"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 3 Buttons Green/Red/Purple");
    }
    
    [ContextMenu("Test Dialog/3 Buttons Mixed")]
    public void TestDialog3ButtonsMixed()
    {
        Log("Testing 3-button dialog with mixed styles...");
        DialogRequest dialog = DialogRequest.Create("Choose Action", "What would you like to do?")
            .AddButton("Accept", DialogButtonStyle.Green, () => { Log("Accept"); }, true)
            .AddButton("Maybe Later", DialogButtonStyle.Yellow, () => { Log("Maybe Later"); }, true)
            .AddButton("Decline", DialogButtonStyle.Red, () => { Log("Decline"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog 3 Buttons Mixed");
    }
    
    #endregion
    
    #region Test Dialog - Background Behavior
    
    [ContextMenu("Test Dialog/Background Close Default (Builder)")]
    public void TestDialogBackgroundCloseDefault()
    {
        Log("Testing Builder default CloseOnBackgroundClick (should be true)...");
        // The only button has a null callback, because this test looks only at the
        // CloseOnBackgroundClick value the builder produced.
        DialogRequest dialog = DialogRequest.Create("Default Background", "Builder default should allow background close")
            .AddButton("OK", DialogButtonStyle.Purple, null, true)
            .Build();

        // Checks the builder's default value before showing anything; on failure no dialog is
        // shown.
        if (dialog.CloseOnBackgroundClick)
        {
            popupManager.ShowDialog(dialog);
            LogSuccess("Dialog Background Close Default (Builder=true)");
        }
        else
        {
            LogFailure("Background Close Default", "Builder default was false; expected true");
        }
    }

    [ContextMenu("Test Dialog/Background Close Enabled")]
    public void TestDialogBackgroundCloseEnabled()
    {
        Log("Testing dialog with background close enabled...");
        DialogRequest dialog = DialogRequest.Create("Click Outside", "You can click outside to close")
            .AddButton("Or Click Here", DialogButtonStyle.Purple, null, true)
            .SetCloseOnBackground(true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Background Close Enabled");
    }

    [ContextMenu("Test Dialog/Cancel Sound (Red Button)")]
    public void TestDialogCancelSound()
    {
        Log("Testing Red button plays cancel sound (listen for DialogCancel)...");
        // Both callbacks only log; which sound plays for each style has to be judged by ear, and
        // the pass is recorded before any click.
        DialogRequest dialog = DialogRequest.Create("Sound Test", "Green=confirm sound, Red=cancel sound")
            .AddButton("Confirm", DialogButtonStyle.Green, () => { Log("Confirm clicked (confirm sound)"); }, true)
            .AddButton("Cancel", DialogButtonStyle.Red, () => { Log("Cancel clicked (cancel sound)"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Cancel Sound (manual listen)");
    }
    
    [ContextMenu("Test Dialog/Background Close Disabled")]
    public void TestDialogBackgroundCloseDisabled()
    {
        Log("Testing dialog with background close disabled...");
        DialogRequest dialog = DialogRequest.Create("Must Click Button", "Background click is disabled")
            .AddButton("Close", DialogButtonStyle.Red, null, true)
            .SetCloseOnBackground(false)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Background Close Disabled");
    }
    
    [ContextMenu("Test Dialog/Background Custom Action")]
    public void TestDialogBackgroundCustomAction()
    {
        Log("Testing dialog with custom background action...");
        DialogRequest dialog = DialogRequest.Create("Background Action", "Click outside triggers custom action")
            .AddButton("Or Click Here", DialogButtonStyle.Blue, null, true)
            .SetCloseOnBackground(true)
            .SetBackgroundAction(() => { Log("Custom background action executed!"); })
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Background Custom Action");
    }
    
    #endregion
    
    #region Test Dialog - Priority
    
    [ContextMenu("Test Dialog/Priority Low")]
    public void TestDialogPriorityLow()
    {
        Log("Testing low priority dialog...");
        // Each single priority test submits one dialog, so nothing competes with it; ordering
        // between priorities is only visible in the Priority Queue test.
        DialogRequest dialog = DialogRequest.Create("Low Priority", "This is a low priority dialog")
            .AddButton("OK", DialogButtonStyle.Blue, null, true)
            .SetPriority(PopupPriority.Low)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Priority Low");
    }
    
    [ContextMenu("Test Dialog/Priority Normal")]
    public void TestDialogPriorityNormal()
    {
        Log("Testing normal priority dialog...");
        DialogRequest dialog = DialogRequest.Create("Normal Priority", "This is a normal priority dialog")
            .AddButton("OK", DialogButtonStyle.Purple, null, true)
            .SetPriority(PopupPriority.Normal)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Priority Normal");
    }
    
    [ContextMenu("Test Dialog/Priority High")]
    public void TestDialogPriorityHigh()
    {
        Log("Testing high priority dialog...");
        DialogRequest dialog = DialogRequest.Create("High Priority", "This is a high priority dialog")
            .AddButton("OK", DialogButtonStyle.Red, null, true)
            .SetPriority(PopupPriority.High)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Priority High");
    }
    
    [ContextMenu("Test Dialog/Priority Queue")]
    public void TestDialogPriorityQueue()
    {
        // All three go into the queue in the same frame, so the order in which they appear is what
        // shows the priority ordering.
        Log("Testing priority queue (Low → Normal → High)...");
        DialogRequest lowDialog = DialogRequest.Create("LOW", "I was added first but show last")
            .AddButton("OK", DialogButtonStyle.Blue, null, true)
            .SetPriority(PopupPriority.Low)
            .Build();
        DialogRequest normalDialog = DialogRequest.Create("NORMAL", "I was added second")
            .AddButton("OK", DialogButtonStyle.Purple, null, true)
            .SetPriority(PopupPriority.Normal)
            .Build();
        DialogRequest highDialog = DialogRequest.Create("HIGH", "I was added last but show first")
            .AddButton("OK", DialogButtonStyle.Red, null, true)
            .SetPriority(PopupPriority.High)
            .Build();
        // Submitted Low, Normal, High; if an earlier dialog is still open, all three wait and the
        // order they appear in is the result to check.
        popupManager.ShowDialog(lowDialog);
        popupManager.ShowDialog(normalDialog);
        popupManager.ShowDialog(highDialog);
        LogSuccess("Dialog Priority Queue");
    }
    
    #endregion
    
    #region Test Dialog - Edge Cases
    
    [ContextMenu("Test Dialog/Null Callback Safe")]
    public void TestDialogNullCallbackSafe()
    {
        Log("Testing dialog with null callbacks (should not crash)...");
        // Both buttons carry null callbacks, so a click can be handled only if the dialog copes
        // with a missing action.
        DialogRequest dialog = DialogRequest.Create("Null Callback Test", "Clicking buttons should not crash")
            .AddButton("Button 1", DialogButtonStyle.Green, null, true)
            .AddButton("Button 2", DialogButtonStyle.Red, null, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Null Callback Safe");
    }
    
    [ContextMenu("Test Dialog/CloseOnClick False")]
    public void TestDialogCloseOnClickFalse()
    {
        Log("Testing dialog where button doesn't close...");
        // The counter is captured by the lambda, so it keeps counting across clicks for as long as
        // this dialog is open.
        int clickCount = 0;
        DialogRequest dialog = DialogRequest.Create("Click Counter", "Button won't close dialog")
            .AddButton("Click Me!", DialogButtonStyle.Yellow, () => { 
                clickCount++; 
                Log($"Clicked {clickCount} times!"); 
            }, false)
            .AddButton("Close", DialogButtonStyle.Red, null, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog CloseOnClick False");
    }
    
    [ContextMenu("Test Dialog/Disabled Button")]
    public void TestDialogDisabledButton()
    {
        Log("Testing dialog with disabled button...");
        DialogRequest dialog = DialogRequest.Create("Disabled Button", "One button is disabled")
            .AddButton("Active", DialogButtonStyle.Green, () => { Log("Active clicked"); }, true)
            .AddButton("Disabled", DialogButtonStyle.Disable, () => { Log("This should not print"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Disabled Button");
    }

    [ContextMenu("Test Dialog/No Buttons (Default Added)")]
    public void TestDialogNoButtons()
    {
        Log("Testing dialog with no buttons (default should be added)...");
        // No buttons are added, so this depends on the dialog supplying a default one.
        DialogRequest dialog = DialogRequest.Create("No Buttons Defined", "A default OK button should appear")
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog No Buttons (Default Added)");
    }
    
    #endregion
    
    #region Test Dialog - Legacy Compatibility
    
    [ContextMenu("Test Dialog/Legacy Alert")]
    public void TestDialogLegacyAlert()
    {
        Log("Testing legacy Alert factory method...");
        // The Alert factory returns a finished request directly, without a Build call, with one
        // confirm label and callback.
        DialogRequest dialog = DialogRequest.Alert("Legacy Alert", "This uses the legacy Alert method", "Got it", () => {
            Log("Legacy alert confirmed");
        });
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Legacy Alert");
    }
    
    [ContextMenu("Test Dialog/Legacy Confirm")]
    public void TestDialogLegacyConfirm()
    {
        Log("Testing legacy Confirm factory method...");
        // Confirm takes the confirm and cancel callbacks before the two labels; "Yes" is paired
        // with the first callback and "No" with the second.
        DialogRequest dialog = DialogRequest.Confirm("Legacy Confirm", "This uses the legacy Confirm method",
            () => { Log("Legacy confirmed"); },
            () => { Log("Legacy cancelled"); },
            "Yes", "No");
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Legacy Confirm");
    }
    
    [ContextMenu("Test Dialog/Legacy Constructor")]
    public void TestDialogLegacyConstructor()
    {
        Log("Testing legacy constructor...");
        // The two true values are passed positionally, so their meaning comes only from the
        // parameter order of this constructor; the labels and callbacks come in confirm, cancel
        // order.
        DialogRequest dialog = new DialogRequest(
            "Legacy Constructor",
            "This uses the legacy constructor",
            "Accept",
            "Decline",
            () => { Log("Legacy constructor confirm"); },
            () => { Log("Legacy constructor cancel"); },
            true,
            true,
            PopupPriority.Normal
        );
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Legacy Constructor");
    }
    
    [ContextMenu("Test Dialog/Legacy Simple Constructor")]
    public void TestDialogLegacySimpleConstructor()
    {
        Log("Testing legacy simple constructor (2 args)...");
        // Two-argument constructor with only a title and a message, so like TestDialogNoButtons it
        // supplies no button of its own.
        DialogRequest dialog = new DialogRequest("Simple Title", "Simple Message");
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Legacy Simple Constructor");
    }
    
    #endregion
    
    #region Test Dialog - Callbacks
    
    [ContextMenu("Test Dialog/Callbacks")]
    public void TestDialogCallbacks()
    {
        Log("Testing dialog callbacks...");
        // Every button closes the dialog, so only one of the three callbacks can run per showing;
        // seeing all three needs the test run three times.
        DialogRequest dialog = DialogRequest.Create("Callback Test", "Click buttons to test callbacks")
            .AddButton("Green", DialogButtonStyle.Green, () => { Log("✓ Green callback executed"); }, true)
            .AddButton("Yellow", DialogButtonStyle.Yellow, () => { Log("✓ Yellow callback executed"); }, true)
            .AddButton("Red", DialogButtonStyle.Red, () => { Log("✓ Red callback executed"); }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Callbacks Setup");
    }
    
    [ContextMenu("Test Dialog/Chain Actions")]
    public void TestDialogChainActions()
    {
        Log("Testing dialog chain actions...");
        DialogRequest dialog = DialogRequest.Create("Chain Test", "Confirm to show another dialog")
            .AddButton("Show Next", DialogButtonStyle.Purple, () => {
                // The second dialog is requested from inside the first dialog's button callback,
                // while the first one is still closing.
                DialogRequest nextDialog = DialogRequest.Create("Second Dialog", "This was triggered by first dialog")
                    .AddButton("Show Toast", DialogButtonStyle.Green, () => {
                        // The toast comes from the second dialog's button, so it appears only
                        // after both dialogs have been confirmed in turn.
                        popupManager.ShowToast(ToastRequest.Success("Chain completed!", 2f));
                    }, true)
                    .Build();
                // Shown from within the callback, so if the first dialog has not finished closing,
                // the second one goes through the manager's queue.
                popupManager.ShowDialog(nextDialog);
            }, true)
            .AddButton("Cancel", DialogButtonStyle.Red, null, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Dialog Chain Actions");
    }
    
    #endregion
    
    #region Test Dialog - Runner
    
    [ContextMenu("Test Dialog/Tests")]
    public void RunDialogTests()
    {
        Log("========== Running Dialog Tests ==========");
        
        // Nine tests are called in one frame, so up to nine dialogs pile into the dialog queue and
        // each records its pass before any is seen. TestDialogBackgroundCloseDefault is the only
        // one here that can record a failure, and when it does it shows no dialog.
        TestDialog1ButtonPurple();
        TestDialog2ButtonsGreenRed();
        TestDialog3ButtonsYellowOrangeBlue();
        
        TestDialogBackgroundCloseDefault();
        TestDialogBackgroundCloseEnabled();
		
        TestDialogPriorityNormal();
        TestDialogNullCallbackSafe();
        TestDialogLegacyAlert();
        TestDialogLegacyConfirm();
        
        Log("========== Dialog Tests Complete ==========");
    }
    
    #endregion

    #region Test Integration Dialog + Loading
    
    [ContextMenu("Test Integration/Dialog + Loading")]
    public void TestDialogWithLoading()
    {
        Log("Testing dialog + loading integration...");
        DialogRequest dialog = DialogRequest.Create("Confirm Operation", "Start loading after confirm?")
            .AddButton("Start", DialogButtonStyle.Green, () => {
                popupManager.ShowLoading("Loading started...");
                // The delayed hide is started on this component, so disabling or destroying it
                // before 2 seconds leaves the loading popup showing.
                StartCoroutine(HideLoadingAfterDelay(2f));
            }, true)
            .AddButton("Cancel", DialogButtonStyle.Red, null, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Integration Dialog + Loading");
    }
    
    /// <summary>
    /// Uses the parameterless HideLoading, so it hides whatever loading is current rather than a
    /// specific request, and logs afterwards.
    /// </summary>
    private IEnumerator HideLoadingAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        popupManager.HideLoading();
        Log("Loading hidden after delay");
    }
    
    [ContextMenu("Test Integration/Toast After Dialog")]
    public void TestToastAfterDialog()
    {
        Log("Testing toast after dialog close...");
        DialogRequest dialog = DialogRequest.Create("Finish Process", "Confirm to show toast")
            .AddButton("Confirm", DialogButtonStyle.Green, () => {
                // The Success and Error factories each take the message and a duration, and each
                // button shows a different toast type, so the colour shows which button was
                // clicked.
                popupManager.ShowToast(ToastRequest.Success("Process completed successfully!", 2f));
            }, true)
            .AddButton("Cancel", DialogButtonStyle.Red, () => {
                popupManager.ShowToast(ToastRequest.Error("Process cancelled", 2f));
            }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Integration Toast After Dialog");
    }
    
    [ContextMenu("Test Integration/Notification + Dialog")]
    public void TestNotificationWithDialog()
    {
        Log("Testing notification triggering dialog...");
        // Takes the title, the message and the duration, then SetOnClick attaches the action; only
        // clicking the notification opens the dialog.
        NotificationRequest notification = new NotificationRequest("New Alert", "Click to open dialog", 4f)
            .SetOnClick(() => {
                DialogRequest dialog = DialogRequest.Create("Opened from Notification", "This dialog was triggered from notification")
                    .AddButton("Nice!", DialogButtonStyle.Purple, null, true)
                    .Build();
                popupManager.ShowDialog(dialog);
            });
        popupManager.ShowNotification(notification);
        LogSuccess("Integration Notification + Dialog");
    }
    
    #endregion

    #region Test Integration Combined
    
    [ContextMenu("Test Integration/Full Flow")]
    public void TestFullFlow()
    {
        Log("Testing full popup flow...");
        StartCoroutine(FullFlowRoutine());
    }
    
    private IEnumerator FullFlowRoutine()
    {
        // The whole routine takes 1.5 + 3 = 4.5 seconds before the pass line is written.
        popupManager.ShowLoading("Starting process...");
        // The dialog is shown only after loading is hidden, so the two are never requested at the
        // same time.
        yield return new WaitForSeconds(1.5f);
        popupManager.HideLoading();
        
        DialogRequest dialog = DialogRequest.Create("Confirm Step", "Proceed to next step?")
            .AddButton("Yes", DialogButtonStyle.Green, () => {
                // Yes and No lead to Info and Warning toasts respectively, so the toast type shows
                // the choice.
                popupManager.ShowToast(ToastRequest.Info("Moving to next step", 2f));
            }, true)
            .AddButton("No", DialogButtonStyle.Red, () => {
                popupManager.ShowToast(ToastRequest.Warning("Step skipped", 2f));
            }, true)
            .Build();
        popupManager.ShowDialog(dialog);
        
        // A 3 second wait, with the notification shown afterwards whether or not the dialog is
        // still open.
        yield return new WaitForSeconds(3f);
        
        popupManager.ShowNotification(new NotificationRequest("Process Done", "Everything completed successfully", 3f));
        LogSuccess("Integration Full Flow");
    }
    
    [ContextMenu("Test Integration/Loading + Notification")]
    public void TestLoadingWithNotification()
    {
        Log("Testing loading with notification...");
        StartCoroutine(LoadingNotificationRoutine());
    }
    
    private IEnumerator LoadingNotificationRoutine()
    {
        popupManager.ShowLoading("Processing...");
        // Loading stays up 2 seconds and the notification is shown only after HideLoading, so the
        // two are never requested together.
        yield return new WaitForSeconds(2f);
        popupManager.HideLoading();
        
        popupManager.ShowNotification(new NotificationRequest("Complete", "Processing finished!", 3f));
        LogSuccess("Integration Loading + Notification");
    }
    
    [ContextMenu("Test Integration/All Popups")]
    public void TestAllPopups()
    {
        Log("Testing all popup types together...");
        StartCoroutine(AllPopupsRoutine());
    }
    
    private IEnumerator AllPopupsRoutine()
    {
        // Staggered by 0.5 seconds: the toast starts at 0, the notification at 0.5 and the dialog
        // at 1.0. With the toast's duration of 2, which the toast tests describe in seconds, all
        // three should be up together between 1.0 and 2.0 seconds.
        popupManager.ShowToast(ToastRequest.Info("Starting test", 2f));
        yield return new WaitForSeconds(0.5f);
        
        popupManager.ShowNotification(new NotificationRequest("Test", "Testing all popups", 5f));
        yield return new WaitForSeconds(0.5f);
        
        DialogRequest dialog = DialogRequest.Create("Dialog", "All popups are visible!")
            .AddButton("Button 1", DialogButtonStyle.Green, null, true)
            .AddButton("Button 2", DialogButtonStyle.Yellow, null, true)
            .AddButton("Button 3", DialogButtonStyle.Red, null, true)
            .Build();
        popupManager.ShowDialog(dialog);
        // The pass is recorded as soon as the dialog is requested, without checking that the three
        // popup types were visible together.
        LogSuccess("Integration All Popups");
    }
    
    [ContextMenu("Test Integration/Complex Chain")]
    public void TestComplexChain()
    {
        Log("Testing complex popup chain...");
        
        DialogRequest dialog = DialogRequest.Create("Start Chain", "This will trigger a chain of popups")
            .AddButton("Start", DialogButtonStyle.Green, () => {
                // Loading is shown in the button's callback, before the routine that updates and
                // hides it starts, so its first message is Step 1.
                popupManager.ShowLoading("Step 1...");
                // Loading is shown here and hidden by ComplexChainRoutine after 3 seconds, with
                // the message updated at 1 and 2 seconds.
                StartCoroutine(ComplexChainRoutine());
            }, true)
            .AddButton("Skip", DialogButtonStyle.Yellow, null, true)
            .AddButton("Cancel", DialogButtonStyle.Red, null, true)
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Integration Complex Chain Started");
    }
    
    /// <summary>
    /// Runs 1 + 1 + 1 = 3 seconds of updates before showing the final dialog; that dialog's Show
    /// Result button then requests a toast and a notification together.
    /// </summary>
    private IEnumerator ComplexChainRoutine()
    {
        yield return new WaitForSeconds(1f);
        popupManager.UpdateLoadingMessage("Step 2...");
        yield return new WaitForSeconds(1f);
        popupManager.UpdateLoadingMessage("Step 3...");
        yield return new WaitForSeconds(1f);
        popupManager.HideLoading();
        
        DialogRequest dialog = DialogRequest.Create("Chain Complete", "All steps finished successfully!")
            .AddButton("Show Result", DialogButtonStyle.Blue, () => {
                popupManager.ShowToast(ToastRequest.Success("Chain completed!", 2f));
                popupManager.ShowNotification(new NotificationRequest("Done", "All operations finished", 3f));
            }, true)
            .Build();
        popupManager.ShowDialog(dialog);
    }
    
    [ContextMenu("Test Integration/Dialog Queue Mixed")]
    public void TestDialogQueueMixed()
    {
        Log("Testing mixed dialog queue...");
        // All three dialogs share Normal priority, so this exercises queueing between equal
        // priorities rather than priority ordering, with one, two and three buttons in turn.
        DialogRequest first = DialogRequest.Create("Alert!", "This is an alert message")
            .AddButton("OK", DialogButtonStyle.Red, null, true)
            .SetPriority(PopupPriority.Normal)
            .Build();
        DialogRequest second = DialogRequest.Create("Confirm?", "Do you want to proceed?")
            .AddButton("Yes", DialogButtonStyle.Green, null, true)
            .AddButton("No", DialogButtonStyle.Red, null, true)
            .SetPriority(PopupPriority.Normal)
            .Build();
        DialogRequest third = DialogRequest.Create("Choose", "Select an option")
            .AddButton("Option A", DialogButtonStyle.Blue, null, true)
            .AddButton("Option B", DialogButtonStyle.Yellow, null, true)
            .AddButton("Option C", DialogButtonStyle.Orange, null, true)
            .SetPriority(PopupPriority.Normal)
            .Build();
        popupManager.ShowDialog(first);
        popupManager.ShowDialog(second);
        popupManager.ShowDialog(third);
        LogSuccess("Integration Dialog Queue Mixed");
    }
    
    [ContextMenu("Test Integration/Error Recovery")]
    public void TestErrorRecoveryFlow()
    {
        Log("Testing error recovery flow...");
        // Loading is shown before the coroutine starts, and ErrorRecoveryRoutine hides it after 2
        // seconds.
        popupManager.ShowLoading("Connecting to server...");
        StartCoroutine(ErrorRecoveryRoutine());
    }
    
    private IEnumerator ErrorRecoveryRoutine()
    {
        yield return new WaitForSeconds(2f);
        popupManager.HideLoading();
        
        DialogRequest dialog = DialogRequest.Create("Connection Failed", "Could not connect to server. What would you like to do?")
            .AddButton("Retry", DialogButtonStyle.Green, () => {
                popupManager.ShowLoading("Retrying...");
                StartCoroutine(RetryRoutine());
            }, true)
            .AddButton("Offline Mode", DialogButtonStyle.Yellow, () => {
                popupManager.ShowToast(ToastRequest.Info("Switched to offline mode", 2f));
            }, true)
            .AddButton("Cancel", DialogButtonStyle.Red, () => {
                popupManager.ShowToast(ToastRequest.Error("Operation cancelled", 2f));
            }, true)
            .SetCloseOnBackground(false)
            .Build();
        popupManager.ShowDialog(dialog);
        // Written right after the dialog is requested, before any of its three branches is chosen.
        LogSuccess("Integration Error Recovery");
    }
    
    private IEnumerator RetryRoutine()
    {
        yield return new WaitForSeconds(1.5f);
        popupManager.HideLoading();
        popupManager.ShowToast(ToastRequest.Success("Connected successfully!", 2f));
        popupManager.ShowNotification(new NotificationRequest("Connected", "You are now connected to the server", 3f));
    }
    
    [ContextMenu("Test Integration/Background Action")]
    public void TestBackgroundActionIntegration()
    {
        Log("Testing background action with other popups...");
        DialogRequest dialog = DialogRequest.Create("Background Test", "Click outside to trigger action")
            .AddButton("Or Click Here", DialogButtonStyle.Purple, null, true)
            .SetCloseOnBackground(true)
            .SetBackgroundAction(() => {
                popupManager.ShowToast(ToastRequest.Warning("Closed via background click", 2f));
            })
            .Build();
        popupManager.ShowDialog(dialog);
        LogSuccess("Integration Background Action");
    }
    
    #endregion

    [ContextMenu("Test Integration/Run Integration Tests")]
    public void RunIntegrationTests()
    {
        Log("========== Running Integration Tests ==========");
        
        // All ten tests start in one frame. Full Flow, Loading + Notification and Error Recovery
        // each show loading at once and hide it with the parameterless HideLoading at 1.5, 2 and 2
        // seconds, so their loading phases overlap, and the dialogs requested immediately wait in
        // the dialog queue.
        TestDialogWithLoading();
        TestToastAfterDialog();
        TestNotificationWithDialog();
        TestFullFlow();
        TestLoadingWithNotification();
        TestAllPopups();
        TestComplexChain();
        TestDialogQueueMixed();
        TestErrorRecoveryFlow();
        TestBackgroundActionIntegration();
        
        Log("========== Integration Tests Complete ==========");
    }

    #region Test Loading
    
    [ContextMenu("Test Loading/Basic Show-Hide")]
    public void TestLoadingBasic()
    {
        Log("Test Loading/Testing basic loading...");
        // Uses the string overload; HideLoadingAfterDelayLoading hides it 2 seconds later with the
        // parameterless HideLoading.
        popupManager.ShowLoading("Loading...");
        StartCoroutine(HideLoadingAfterDelayLoading(2f));
        LogSuccess("Loading Basic");
    }

    [ContextMenu("Test Loading/Check Minimum Time")]
    public void TestLoadingCheckMinimumTime()
    {
        Log("Test Loading Check Minimum Time");
        // SetShowTime(2f) sets the minimum display time the following hide has to respect. This
        // test calls neither LogSuccess nor LogFailure, so it leaves the counters unchanged and
        // its result is read only by watching the popup.
        var request = new LoadingRequest("Loading...")
            .SetShowTime(2f);
        
        // Uses the PopupManager singleton instead of the popupManager field; both are expected to
        // point to the same manager.
        PopupManager.Instance.ShowLoading(request);
        // Hides immediately after showing, so the popup is kept up only by the request's 2 second
        // show time.
        PopupManager.Instance.HideLoading(request);
    }
    
    [ContextMenu("Test Loading/Custom Message")]
    public void TestLoadingCustomMessage()
    {
        Log("Testing loading with custom message...");
        // Same pattern as the basic test, with a longer message and a 3 second hide.
        popupManager.ShowLoading("Please wait while we process your request...");
        StartCoroutine(HideLoadingAfterDelayLoading(3f));
        LogSuccess("Loading Custom Message");
    }
    
    [ContextMenu("Test Loading/Update Message")]
    public void TestLoadingUpdateMessage()
    {
        Log("Testing loading message update...");
        StartCoroutine(LoadingUpdateSequence());
    }
    
    private IEnumerator LoadingUpdateSequence()
    {
        // Four messages 1 second apart, so the pass is written about 4 seconds after starting.
        popupManager.ShowLoading("Step 1: Initializing...");
        yield return new WaitForSeconds(1f);
        
        popupManager.UpdateLoadingMessage("Step 2: Loading data...");
        yield return new WaitForSeconds(1f);
        
        popupManager.UpdateLoadingMessage("Step 3: Processing...");
        yield return new WaitForSeconds(1f);
        
        popupManager.UpdateLoadingMessage("Step 4: Finalizing...");
        yield return new WaitForSeconds(1f);
        
        popupManager.HideLoading();
        LogSuccess("Loading Update Message");
    }
    
    [ContextMenu("Test Loading/Multiple Show Calls")]
    public void TestLoadingMultipleShow()
    {
        Log("Testing multiple loading show calls (must reuse a single popup)...");
        // Three string-overload calls with no request objects in one frame; the coroutine then
        // checks that only one popup object became visible.
        popupManager.ShowLoading("First call");
        popupManager.ShowLoading("Second call");
        popupManager.ShowLoading("Third call");
        StartCoroutine(MultipleShowSequence());
    }
    
    private IEnumerator MultipleShowSequence()
    {
        yield return new WaitForSeconds(0.5f);
        // Waits half a second first so that any extra instances created by the repeated Show calls
        // have been activated before counting.
        int count = CountActiveLoadingPopups();
        if (count != 1)
        {
            LogFailure("Loading Multiple Show Calls", $"Expected exactly 1 loading popup, found {count}");
            // Force-hides on failure because a plain HideLoading might leave some of the extra
            // popups up and spoil the next test.
            popupManager.ForceHideLoading();
            yield break;
        }
        Log("Only one loading popup is visible after 3 Show calls (expected)");
        // A single parameterless hide after three Show calls; the check below expects that one
        // call to clear the loading entirely.
        popupManager.HideLoading();
        yield return new WaitForSeconds(1f);
        
        // Both the manager's flag and the scene count must say hidden, so a popup object left
        // behind is caught even when the flag is already clear.
        if (popupManager.IsLoadingActive || CountActiveLoadingPopups() != 0)
        {
            LogFailure("Loading Multiple Show Calls", "Loading did not hide after HideLoading()");
        }
        else
        {
            LogSuccess("Loading Multiple Show Calls");
        }
    }

    private int CountActiveLoadingPopups()
    {
        int count = 0;
        // Counts scene objects that are active in the hierarchy, so pooled inactive instances are
        // not counted as visible.
        LoadingPopup[] popups = UnityEngine.Object.FindObjectsByType<LoadingPopup>(FindObjectsSortMode.None);
        for (int i = 0; i < popups.Length; i++)
        {
            // The null test uses Unity's overloaded equality, which is also true for an object
            // destroyed after it was found.
            if (popups[i] != null && popups[i].gameObject.activeInHierarchy)
            {
                count++;
            }
        }
        return count;
    }

    [ContextMenu("Test Loading/Reshow During Min Display")]
    public void TestLoadingReshowDuringMinDisplay()
    {
        Log("Testing re-show while the min-display delayed-hide is pending...");
        StartCoroutine(ReshowDuringMinDisplaySequence());
    }

    private IEnumerator ReshowDuringMinDisplaySequence()
    {
        // Request 1 is hidden straight away, so its hide is delayed until its 0.6 second minimum
        // has passed; request 2 is shown at 0.3 seconds, while that delayed hide is still pending.
        var req1 = new LoadingRequest("Request 1").SetShowTime(0.6f);
        popupManager.ShowLoading(req1);
        popupManager.HideLoading(req1);

        yield return new WaitForSeconds(0.3f);

        var req2 = new LoadingRequest("Request 2").SetShowTime(0.6f);
        popupManager.ShowLoading(req2);

        // At 0.8 seconds the first request's delayed hide is already due, so a popup still visible
        // here means the re-show kept it alive.
        yield return new WaitForSeconds(0.5f);

        int count = CountActiveLoadingPopups();
        bool stillActive = popupManager.IsLoadingActive;
        if (count == 1 && stillActive)
        {
            Log("Single popup survived the re-show (expected). Now hiding it.");
            // Hides with req2 itself, the request that is still registered, so the popup should go
            // away once its 0.6 second minimum is met.
            popupManager.HideLoading(req2);
        }
        else
        {
            LogFailure("Loading Reshow During Min Display", $"Expected 1 active popup that is still visible, found {count} (IsLoadingActive={stillActive})");
            // ForceHideLoading is used on failure so that a stuck popup does not make the
            // following tests fail too.
            popupManager.ForceHideLoading();
            yield break;
        }

        yield return new WaitForSeconds(1f);
        // After one more second, request 2's 0.6 second minimum has passed, so any loading popup
        // still active has not been released.
        if (popupManager.IsLoadingActive || CountActiveLoadingPopups() != 0)
        {
            LogFailure("Loading Reshow During Min Display", "Loading got stuck on screen");
        }
        else
        {
            LogSuccess("Loading Reshow During Min Display");
        }
    }
    
    [ContextMenu("Test Loading/Force Hide")]
    public void TestLoadingForceHide()
    {
        Log("Testing loading force hide...");
        // Three string-overload calls are stacked before ForceHideLoading; the pass is recorded
        // without reading IsLoadingActive, so whether the popup went away at once is judged by
        // eye.
        popupManager.ShowLoading("Call 1");
        popupManager.ShowLoading("Call 2");
        popupManager.ShowLoading("Call 3");
        popupManager.ForceHideLoading();
        Log("Force hide called - loading should be hidden immediately");
        LogSuccess("Loading Force Hide");
    }

    [ContextMenu("Test Loading/Multi Request With OnHide")]
    public void TestLoadingMultiRequestOnHide()
    {
        Log("Testing multi-request loading with per-request OnHide...");
        // A local captured by both OnHide lambdas, so either callback firing raises the same
        // counter.
        int hideCount = 0;
        // Both requests use the constructor with Set calls and a 0.2 second minimum, so each
        // minimum has passed by the time the coroutine hides it 0.5 and 1.0 seconds in.
        var req1 = new LoadingRequest("Request 1")
            .SetShowTime(0.2f)
            .SetOnHide(() => { hideCount++; Log("OnHide for request 1"); });
        var req2 = new LoadingRequest("Request 2")
            .SetShowTime(0.2f)
            .SetOnHide(() => { hideCount++; Log("OnHide for request 2"); });

        popupManager.ShowLoading(req1);
        popupManager.ShowLoading(req2);

        // The hide count is passed in as a delegate because the int is captured by the OnHide
        // lambdas; passing it as a value would freeze it at 0.
        StartCoroutine(MultiRequestHideSequence(req1, req2, () => hideCount));
    }

    private IEnumerator MultiRequestHideSequence(LoadingRequest req1, LoadingRequest req2, Func<int> getHideCount)
    {
        yield return new WaitForSeconds(0.5f);

        // Hidden 0.5 seconds after showing, past req1's 0.2 second minimum, so any delay before
        // its OnHide comes from the manager and not from the minimum time.
        popupManager.HideLoading(req1);
        Log("Hid request 1 - loading should still be visible");
        // With req2 still registered, hiding req1 alone must leave the popup up; its OnHide firing
        // here is expected and still counts toward the 2.
        if (!popupManager.IsLoadingActive)
        {
            LogFailure("Multi Request OnHide", "Loading hid after first request Hide()");
        }
        else
        {
            Log("Loading still active after first hide (expected)");
        }

        yield return new WaitForSeconds(0.5f);

        // Hidden 1.0 second after showing, with nothing left registered, so the loading popup
        // should now close for good.
        popupManager.HideLoading(req2);
        Log("Hid request 2 - loading should hide");
        yield return new WaitForSeconds(0.8f);

        // The check runs 0.8 seconds after the last hide, which is longer than the 0.2 second
        // minimums, so both OnHide callbacks should have run by then.
        if (getHideCount() == 2)
        {
            LogSuccess("Loading Multi Request With OnHide");
        }
        else
        {
            LogFailure("Multi Request OnHide", $"Expected 2 OnHide calls, got {getHideCount()}");
        }
    }

    [ContextMenu("Test Loading/Cancel Invokes OnHide")]
    public void TestLoadingCancelInvokesOnHide()
    {
        Log("Testing cancel invokes OnCancel + OnHide for all active requests...");
        int cancelCount = 0;
        int hideCount = 0;
        // Builder form: AsCancellable(true) makes the request cancellable, and the cancel and hide
        // callbacks each raise their own counter. The second request is built the same way, so one
        // Cancel click should bring both counters to 2.
        var a = LoadingRequest.Create("Cancellable A")
            .WithShowTime(0.1f)
            .AsCancellable(true)
            .WithCancelCallback(() => { cancelCount++; Log("OnCancel A"); })
            .WithOnHide(() => { hideCount++; Log("OnHide A"); })
            .Build();
        var b = LoadingRequest.Create("Cancellable B")
            .WithShowTime(0.1f)
            .AsCancellable(true)
            .WithCancelCallback(() => { cancelCount++; Log("OnCancel B"); })
            .WithOnHide(() => { hideCount++; Log("OnHide B"); })
            .Build();

        // Both requests are live together, so a single Cancel click on the shared popup has to
        // reach both of them.
        popupManager.ShowLoading(a);
        popupManager.ShowLoading(b);
        Log("Click the Cancel button on the loading popup to complete this test.");
        // The counts logged here are always 0; the final values show only in the per-callback log
        // lines after Cancel is clicked.
        Log($"Track: cancelCount/hideCount should both become 2. (cancel={cancelCount}, hide={hideCount})");
        // Passes as soon as the request is set up; the real result has to be read from the log.
        LogSuccess("Loading Cancel Invokes OnHide (manual - click Cancel)");
    }

    [ContextMenu("Test Loading/MinDisplayTime Single Source")]
    public void TestLoadingMinDisplayTimeSingleSource()
    {
        Log("Testing min display time is owned by SubManager only...");
        // Time.time is read before ShowLoading, so the elapsed time measured includes the call
        // itself.
        float start = Time.time;
        // Shown and hidden in the same frame, so the only thing holding the popup up is the
        // request's 1.0 second minimum display time.
        var req = new LoadingRequest("Min time 1.0s").SetShowTime(1.0f);
        popupManager.ShowLoading(req);
        popupManager.HideLoading(req);

        StartCoroutine(VerifyMinDisplayTime(start, 1.0f));
    }

    private IEnumerator VerifyMinDisplayTime(float start, float expectedMin)
    {
        // Polling every frame makes elapsed accurate to within a frame; if loading never goes
        // inactive, this coroutine never ends.
        while (popupManager.IsLoadingActive)
        {
            yield return null;
        }
        // Elapsed is measured from just before ShowLoading to the first frame in which loading
        // reports inactive.
        float elapsed = Time.time - start;
        // Allows 0.05 seconds for frame timing, because the polling loop sees the hide at most one
        // frame late.
        if (elapsed >= expectedMin - 0.05f)
        {
            LogSuccess($"Loading MinDisplayTime Single Source (elapsed={elapsed:F2}s)");
        }
        else
        {
            LogFailure("MinDisplayTime", $"Hid too early: {elapsed:F2}s < {expectedMin}s");
        }
    }
    
    [ContextMenu("Test Loading/With Timeout")]
    public void TestLoadingWithTimeout()
    {
        Log("Testing loading with timeout...");
        // The message speaks of an auto-hide, but the hide comes from the coroutine started below,
        // not from the request itself.
        popupManager.ShowLoading("This will auto-hide in 5 seconds");
        StartCoroutine(HideLoadingAfterDelayLoading(5f));
        LogSuccess("Loading With Timeout");
    }
    
    [ContextMenu("Test Loading/Rapid Show-Hide")]
    public void TestLoadingRapidShowHide()
    {
        Log("Testing rapid loading show/hide...");
        StartCoroutine(RapidLoadingSequence());
    }
    
    private IEnumerator RapidLoadingSequence()
    {
        // Five cycles of 0.3 seconds shown and 0.2 seconds hidden, 2.5 seconds in all, each
        // starting with a new string-overload Show call.
        for (int i = 0; i < 5; i++)
        {
            popupManager.ShowLoading($"Quick load #{i + 1}");
            yield return new WaitForSeconds(0.3f);
            // The hide is called without a request, so it applies to whatever loading is currently
            // showing.
            popupManager.HideLoading();
            yield return new WaitForSeconds(0.2f);
        }
        LogSuccess("Loading Rapid Show/Hide");
    }
    
    /// <summary>
    /// Same as HideLoadingAfterDelay but writes no log line; used by the loading tests.
    /// </summary>
    private IEnumerator HideLoadingAfterDelayLoading(float delay)
    {
        yield return new WaitForSeconds(delay);
        popupManager.HideLoading();
    }
    
    [ContextMenu("Test Loading/Progress Simulation")]
    public void TestLoadingProgressSimulation()
    {
        Log("Testing loading progress simulation...");
        StartCoroutine(ProgressSimulation());
    }
    
    private IEnumerator ProgressSimulation()
    {
        // The first loop pass sets the same 0% text again, so the popup reads 0% for the first 0.3
        // seconds; the loop then runs 11 × 0.3 = 3.3 seconds before hiding.
        popupManager.ShowLoading("Downloading: 0%");
        
        // i runs 0, 10, ..., 100, which is 11 updates, each 0.3 seconds apart.
        for (int i = 0; i <= 100; i += 10)
        {
            popupManager.UpdateLoadingMessage($"Downloading: {i}%");
            yield return new WaitForSeconds(0.3f);
        }
        
        popupManager.HideLoading();
        LogSuccess("Loading Progress Simulation");
    }
    
    [ContextMenu("Test Loading/Run Loading Tests")]
    public void RunLoadingTests()
    {
        // Runs as a coroutine so each test can finish its own waits; RunAllTestsRoutine yields on
        // RunLoadingTestsRoutine directly instead.
        StartCoroutine(RunLoadingTestsRoutine());
    }

    private IEnumerator RunLoadingTestsRoutine()
    {
        Log("========== Running Loading Tests ==========");

        // Force-hides first so loading left over from earlier menu tests does not change the
        // counts and flags the tests below read.
        popupManager.ForceHideLoading();
        yield return new WaitForSeconds(0.3f);

        // Each test is followed by a wait sized to its own checks, for example the 2.4 seconds
        // here against a 2 second show time, and a ForceHideLoading so nothing left over carries
        // into the next test.
        TestLoadingCheckMinimumTime();
        yield return new WaitForSeconds(2.4f);

        popupManager.ForceHideLoading();
        yield return new WaitForSeconds(0.3f);

        TestLoadingMultiRequestOnHide();
        // Covers 0.5 + 0.5 + 0.8 = 1.8 seconds of waits inside MultiRequestHideSequence, with some
        // margin.
        yield return new WaitForSeconds(2.2f);

        popupManager.ForceHideLoading();
        yield return new WaitForSeconds(0.3f);

        TestLoadingMinDisplayTimeSingleSource();
        // A 1.6 second wait covers the 1.0 second minimum display plus the polling in
        // VerifyMinDisplayTime.
        yield return new WaitForSeconds(1.6f);

        popupManager.ForceHideLoading();
        yield return new WaitForSeconds(0.3f);

        TestLoadingReshowDuringMinDisplay();
        // Covers 0.3 + 0.5 + 1.0 = 1.8 seconds of waits inside the re-show sequence, with some
        // margin.
        yield return new WaitForSeconds(2.2f);

        // Ends with a force hide but no wait; in a full run, CleanupBetweenSuites then adds the
        // settling time.
        popupManager.ForceHideLoading();

        Log("========== Loading Tests Complete ==========");
    }
    
    #endregion
    
    #region Test Notification
    
    [ContextMenu("Test Notification/Basic")]
    public void TestNotificationBasic()
    {
        Log("Testing basic notification...");
        // The constructor takes the title, the message and the display duration; no click or hide
        // callback is attached.
        NotificationRequest notification = new NotificationRequest(
            "Notification",
            "This is a basic notification",
            3f
        );
        popupManager.ShowNotification(notification);
        LogSuccess("Notification Basic");
    }
    
    [ContextMenu("Test Notification/With Action")]
    public void TestNotificationWithAction()
    {
        Log("Testing notification with action...");
        NotificationRequest notification = new NotificationRequest(
            "Action Notification",
            "Click the button to perform action",
            5f
        ).SetOnClick(() => {
            Log("Notification action clicked");
        });
        popupManager.ShowNotification(notification);
        LogSuccess("Notification With Action");
    }
    
    [ContextMenu("Test Notification/Custom Duration")]
    public void TestNotificationCustomDuration()
    {
        Log("Testing notification with custom duration...");
        NotificationRequest notification = new NotificationRequest(
            "Long Notification",
            "This notification will stay for 10 seconds",
            10f
        );
        popupManager.ShowNotification(notification);
        LogSuccess("Notification Custom Duration");
    }
    
    [ContextMenu("Test Notification/Short Duration")]
    public void TestNotificationShortDuration()
    {
        Log("Testing notification with short duration...");
        NotificationRequest notification = new NotificationRequest(
            "Quick Note",
            "Gone in 2 seconds!",
            2f
        );
        popupManager.ShowNotification(notification);
        LogSuccess("Notification Short Duration");
    }
    
    [ContextMenu("Test Notification/Multiple")]
    public void TestNotificationMultiple()
    {
        Log("Testing multiple notifications...");
        // Three notifications are requested in the same frame with equal 4 second durations, so
        // any stacking or queueing is the manager's doing.
        for (int i = 0; i < 3; i++)
        {
            NotificationRequest notification = new NotificationRequest(
                $"Notification #{i + 1}",
                $"This is notification number {i + 1}",
                4f
            );
            popupManager.ShowNotification(notification);
        }
        LogSuccess("Notification Multiple");
    }
    
    [ContextMenu("Test Notification/Sequence")]
    public void TestNotificationSequence()
    {
        Log("Testing notification sequence...");
        StartCoroutine(ShowNotificationSequence());
    }
    
    private IEnumerator ShowNotificationSequence()
    {
        // Each notification lasts 3 seconds and the next starts 1 second later, so up to three are
        // up at once near the 2 second mark.
        for (int i = 0; i < 3; i++)
        {
            NotificationRequest notification = new NotificationRequest(
                $"Sequential #{i + 1}",
                $"Notification {i + 1} of 3",
                3f
            );
            popupManager.ShowNotification(notification);
            yield return new WaitForSeconds(1f);
        }
        LogSuccess("Notification Sequence");
    }
    
    [ContextMenu("Test Notification/With Click Handler")]
    public void TestNotificationClickHandler()
    {
        Log("Testing notification with click handler...");
        NotificationRequest notification = new NotificationRequest(
            "New Message",
            "You have received a new message",
            5f
        ).SetOnClick(() => {
            Log("View action triggered");
        });
        popupManager.ShowNotification(notification);
        LogSuccess("Notification Click Handler");
    }
    
    [ContextMenu("Test Notification/With Hide Callback")]
    public void TestNotificationHideCallback()
    {
        Log("Testing notification with hide callback...");
        NotificationRequest notification = new NotificationRequest(
            "Hide Callback Test",
            "Will log when hidden",
            3f
        ).SetOnHide(() => {
            // Runs when the notification is hidden, so this line appears about 3 seconds after the
            // pass line.
            Log("Notification was hidden");
        });
        popupManager.ShowNotification(notification);
        LogSuccess("Notification Hide Callback");
    }
    
    [ContextMenu("Test Notification/With Icon")]
    public void TestNotificationWithIcon()
    {
        Log("Testing notification with icon...");
        // Built with the same constructor as the basic test and given no icon, so any icon shown
        // comes from the popup itself.
        NotificationRequest notification = new NotificationRequest(
            "Icon Test",
            "This notification should have an icon",
            4f
        );
        popupManager.ShowNotification(notification);
        LogSuccess("Notification With Icon");
    }
    
    [ContextMenu("Test Notification/Run Notification Tests")]
    public void RunNotificationTests()
    {
        Log("========== Running Notification Tests ==========");
        // Seven tests called in one frame; Multiple and Sequence are left out, so no coroutine is
        // started and every line here is written at once.
        TestNotificationBasic();
        TestNotificationWithAction();
        TestNotificationCustomDuration();
        TestNotificationShortDuration();
        TestNotificationClickHandler();
        TestNotificationHideCallback();
        TestNotificationWithIcon();
        Log("========== Notification Tests Complete ==========");
    }
    
    #endregion
    
    #region Test Pooling
    
    [ContextMenu("Test Pooling/Toast")]
    public void TestPoolingToast()
    {
        Log("Testing toast pooling...");
        // Ten toasts of duration 1 in one frame, so all ten requests arrive before the first is
        // shown.
        for (int i = 0; i < 10; i++)
        {
            popupManager.ShowToast(new ToastRequest($"Toast #{i + 1}", 1f));
        }
        LogSuccess("Pooling Toast");
    }
    
    [ContextMenu("Test Pooling/Notification")]
    public void TestPoolingNotification()
    {
        Log("Testing notification pooling...");
        for (int i = 0; i < 5; i++)
        {
            // Five notifications of duration 2 requested in one frame.
            popupManager.ShowNotification(new NotificationRequest($"Notification {i + 1}", "Pooling test", 2f));
        }
        LogSuccess("Pooling Notification");
    }
    
    [ContextMenu("Test Pooling/Dialog")]
    public void TestPoolingDialog()
    {
        Log("Testing dialog pooling...");
        for (int i = 0; i < 3; i++)
        {
            // Three button-less dialogs from the two-argument constructor, all requested in one
            // frame.
            popupManager.ShowDialog(new DialogRequest($"Dialog {i + 1}", "Pooling dialog test"));
        }
        LogSuccess("Pooling Dialog");
    }
    
    [ContextMenu("Test Pooling/Loading")]
    public void TestPoolingLoading()
    {
        Log("Testing loading pooling behavior...");
        StartCoroutine(LoadingPoolingRoutine());
    }
    
    private IEnumerator LoadingPoolingRoutine()
    {
        // Shows and hides twice, 0.5 seconds apart, so the second Show comes after the first hide
        // has had time to finish.
        popupManager.ShowLoading("Loading 1");
        yield return new WaitForSeconds(0.5f);
        popupManager.HideLoading();
        yield return new WaitForSeconds(0.5f);
        
        popupManager.ShowLoading("Loading 2");
        yield return new WaitForSeconds(0.5f);
        popupManager.HideLoading();
        LogSuccess("Pooling Loading");
    }
    
    [ContextMenu("Test Pooling/Mixed")]
    public void TestPoolingMixed()
    {
        Log("Testing mixed popup pooling...");
        StartCoroutine(MixedPoolingRoutine());
    }
    
    private IEnumerator MixedPoolingRoutine()
    {
        popupManager.ShowToast(new ToastRequest("Toast A", 1f));
        yield return new WaitForSeconds(0.2f);
        popupManager.ShowNotification(new NotificationRequest("Notif A", "Mixed pooling", 2f));
        yield return new WaitForSeconds(0.2f);
        popupManager.ShowDialog(new DialogRequest("Dialog A", "Mixed pooling dialog"));
        yield return new WaitForSeconds(1f);
        // Nothing in this routine shows loading, so this hide is called while no loading is
        // active.
        popupManager.HideLoading();
        LogSuccess("Pooling Mixed");
    }
    
    [ContextMenu("Test Pooling/Run Pooling Tests")]
    public void RunPoolingTests()
    {
        Log("========== Running Pooling Tests ==========");
        // Loading and Mixed start coroutines that run on after this method returns, so their pass
        // lines appear after the Complete line.
        TestPoolingToast();
        TestPoolingNotification();
        TestPoolingDialog();
        TestPoolingLoading();
        TestPoolingMixed();
        Log("========== Pooling Tests Complete ==========");
    }

    #endregion
    
    #region Test Sound
    
    [ContextMenu("Test Sound/Dialog Sounds")]
    public void TestSoundDialog()
    {
        Log("Testing dialog sounds...");
        // The sound tests call the PopupSoundManager singleton directly instead of going through
        // popupManager, and each records a pass once the call returns; whether anything is heard
        // has to be checked by ear.
        PopupSoundManager.Instance.PlayDialogShow();
        LogSuccess("Sound Dialog Show");
    }
    
    [ContextMenu("Test Sound/Dialog Confirm")]
    public void TestSoundDialogConfirm()
    {
        Log("Testing dialog confirm sound...");
        PopupSoundManager.Instance.PlayDialogConfirm();
        LogSuccess("Sound Dialog Confirm");
    }
    
    [ContextMenu("Test Sound/Dialog Cancel")]
    public void TestSoundDialogCancel()
    {
        Log("Testing dialog cancel sound...");
        PopupSoundManager.Instance.PlayDialogCancel();
        LogSuccess("Sound Dialog Cancel");
    }
    
    [ContextMenu("Test Sound/Toast Sounds")]
    public void TestSoundToast()
    {
        Log("Testing toast sounds...");
        StartCoroutine(PlayToastSoundsSequence());
    }
    
    private IEnumerator PlayToastSoundsSequence()
    {
        // One sound per toast type, four in all, 0.5 seconds apart, so 1.5 seconds pass before the
        // last plays.
        PopupSoundManager.Instance.PlayToastSound(ToastType.Success);
        yield return new WaitForSeconds(0.5f);
        PopupSoundManager.Instance.PlayToastSound(ToastType.Error);
        yield return new WaitForSeconds(0.5f);
        PopupSoundManager.Instance.PlayToastSound(ToastType.Warning);
        yield return new WaitForSeconds(0.5f);
        PopupSoundManager.Instance.PlayToastSound(ToastType.Info);
        LogSuccess("Sound Toast All Types");
    }
    
    [ContextMenu("Test Sound/Notification Sounds")]
    public void TestSoundNotification()
    {
        Log("Testing notification sounds...");
        PopupSoundManager.Instance.PlayNotificationShow();
        LogSuccess("Sound Notification Show");
    }
    
    [ContextMenu("Test Sound/Notification Click")]
    public void TestSoundNotificationClick()
    {
        Log("Testing notification click sound...");
        PopupSoundManager.Instance.PlayNotificationClick();
        LogSuccess("Sound Notification Click");
    }
    
    [ContextMenu("Test Sound/Loading Sounds")]
    public void TestSoundLoading()
    {
        Log("Testing loading sounds...");
        PopupSoundManager.Instance.PlayLoadingShow();
        LogSuccess("Sound Loading Show");
    }
    
    [ContextMenu("Test Sound/Button Click")]
    public void TestSoundButtonClick()
    {
        Log("Testing button click sound...");
        PopupSoundManager.Instance.PlayButtonClick();
        LogSuccess("Sound Button Click");
    }
    
    [ContextMenu("Test Sound/Background Click")]
    public void TestSoundBackgroundClick()
    {
        Log("Testing background click sound...");
        PopupSoundManager.Instance.PlayBackgroundClick();
        LogSuccess("Sound Background Click");
    }
    
    [ContextMenu("Test Sound/Mute Toggle")]
    public void TestSoundMuteToggle()
    {
        Log("Testing sound mute toggle...");
        // The original value is saved and restored at the end, so that running this test does not
        // leave the mute setting changed.
        bool originalMute = PopupSoundManager.Instance.IsMuted;
        Log($"Original mute state: {originalMute}");
        
        // Writing IsMuted sets the singleton's mute state for every caller until it is restored.
        PopupSoundManager.Instance.IsMuted = true;
        Log("Muted - playing sound (should not be heard)");
        // Whether this sound is actually silent has to be checked by ear; the test passes either
        // way.
        PopupSoundManager.Instance.PlayDialogShow();
        
        PopupSoundManager.Instance.IsMuted = false;
        Log("Unmuted - playing sound (should be heard)");
        PopupSoundManager.Instance.PlayDialogShow();
        
        PopupSoundManager.Instance.IsMuted = originalMute;
        LogSuccess("Sound Mute Toggle");
    }
    
    [ContextMenu("Test Sound/All Sounds Sequence")]
    public void TestSoundAllSequence()
    {
        Log("Testing all sounds in sequence...");
        StartCoroutine(PlayAllSoundsSequence());
    }
    
    private IEnumerator PlayAllSoundsSequence()
    {
        // Eleven sounds with ten 0.3 second waits between them, so the pass line comes about 3
        // seconds after the first sound.
        PopupSoundManager.Instance.PlayDialogShow();
        yield return new WaitForSeconds(0.3f);
        PopupSoundManager.Instance.PlayDialogHide();
        yield return new WaitForSeconds(0.3f);
        PopupSoundManager.Instance.PlayDialogConfirm();
        yield return new WaitForSeconds(0.3f);
        PopupSoundManager.Instance.PlayDialogCancel();
        yield return new WaitForSeconds(0.3f);
        PopupSoundManager.Instance.PlayToastSound(ToastType.Success);
        yield return new WaitForSeconds(0.3f);
        PopupSoundManager.Instance.PlayNotificationShow();
        yield return new WaitForSeconds(0.3f);
        PopupSoundManager.Instance.PlayNotificationClick();
        yield return new WaitForSeconds(0.3f);
        PopupSoundManager.Instance.PlayLoadingShow();
        yield return new WaitForSeconds(0.3f);
        PopupSoundManager.Instance.PlayLoadingHide();
        yield return new WaitForSeconds(0.3f);
        PopupSoundManager.Instance.PlayButtonClick();
        yield return new WaitForSeconds(0.3f);
        PopupSoundManager.Instance.PlayBackgroundClick();
        LogSuccess("Sound All Sequence");
    }
    
    [ContextMenu("Test Sound/Run Sound Tests")]
    public void RunSoundTests()
    {
        Log("========== Running Sound Tests ==========");
        // Nine tests are called in one frame, so their sounds all start together; Toast Sounds and
        // All Sounds Sequence are left out of this suite.
        TestSoundDialog();
        TestSoundDialogConfirm();
        TestSoundDialogCancel();
        TestSoundNotification();
        TestSoundNotificationClick();
        TestSoundLoading();
        TestSoundButtonClick();
        TestSoundBackgroundClick();
        TestSoundMuteToggle();
        Log("========== Sound Tests Complete ==========");
    }
    
    #endregion

    #region Test Toast
    
    [ContextMenu("Test Toast/Basic")]
    public void TestToastBasic()
    {
        Log("Testing basic toast...");
        // No type is set, so this is the toast ShowToastSequence labels as Default.
        ToastRequest toast = new ToastRequest(
            "This is a basic toast message",
            2f
        );
        popupManager.ShowToast(toast);
        LogSuccess("Toast Basic");
    }

    [ContextMenu("Test Toast/Success")]
    public void TestToastSuccess()
    {
        Log("Testing success toast...");
        // The Success, Error, Warning and Info factories each take the message and duration and
        // set the toast type.
        ToastRequest toast = ToastRequest.Success("Operation completed successfully!", 2f);
        popupManager.ShowToast(toast);
        LogSuccess("Toast Success");
    }
    
    [ContextMenu("Test Toast/Error")]
    public void TestToastError()
    {
        Log("Testing error toast...");
        ToastRequest toast = ToastRequest.Error("An error occurred!", 2f);
        popupManager.ShowToast(toast);
        LogSuccess("Toast Error");
    }
    
    [ContextMenu("Test Toast/Warning")]
    public void TestToastWarning()
    {
        Log("Testing warning toast...");
        ToastRequest toast = ToastRequest.Warning("This is a warning!", 2f);
        popupManager.ShowToast(toast);
        LogSuccess("Toast Warning");
    }

    [ContextMenu("Test Toast/Info")]
    public void TestToastInfo()
    {
        Log("Testing info toast...");
        ToastRequest toast = ToastRequest.Info("Here is some information", 2f);
        popupManager.ShowToast(toast);
        LogSuccess("Toast Info");
    }

    [ContextMenu("Test Toast/Custom Duration")]
    public void TestToastCustomDuration()
    {
        Log("Testing toast with custom duration...");
        // Only the duration differs from the basic toast: 5 against 2.
        ToastRequest toast = new ToastRequest(
            "This toast lasts 5 seconds",
            5f
        );
        popupManager.ShowToast(toast);
        LogSuccess("Toast Custom Duration");
    }

    [ContextMenu("Test Toast/Short Duration")]
    public void TestToastShortDuration()
    {
        Log("Testing toast with short duration...");
        ToastRequest toast = new ToastRequest(
            "Quick toast!",
            1f
        );
        popupManager.ShowToast(toast);
        LogSuccess("Toast Short Duration");
    }

    [ContextMenu("Test Toast/All Types Sequence")]
    public void TestToastAllTypesSequence()
    {
        Log("Testing all toast types in sequence...");
        StartCoroutine(ShowToastSequence());
    }
    
    private IEnumerator ShowToastSequence()
    {
        // Five toasts 0.5 seconds apart with a duration of 2 each, so up to four are up at once
        // before the first expires.
        ToastRequest default1 = new ToastRequest("Default Toast", 2f);
        popupManager.ShowToast(default1);
        yield return new WaitForSeconds(0.5f);
        
        ToastRequest success = ToastRequest.Success("Success Toast", 2f);
        popupManager.ShowToast(success);
        yield return new WaitForSeconds(0.5f);
        
        ToastRequest error = ToastRequest.Error("Error Toast", 2f);
        popupManager.ShowToast(error);
        yield return new WaitForSeconds(0.5f);
        
        ToastRequest warning = ToastRequest.Warning("Warning Toast", 2f);
        popupManager.ShowToast(warning);
        yield return new WaitForSeconds(0.5f);
        
        ToastRequest info = ToastRequest.Info("Info Toast", 2f);
        popupManager.ShowToast(info);
        LogSuccess("Toast All Types Sequence");
    }
    
    [ContextMenu("Test Toast/Rapid Fire")]
    public void TestToastRapidFire()
    {
        Log("Testing rapid toast display...");
        for (int i = 0; i < 5; i++)
        {
            // Five toasts requested in one frame, unlike the staggered sequence.
            ToastRequest toast = new ToastRequest($"Toast #{i + 1}", 2f);
            popupManager.ShowToast(toast);
        }
        LogSuccess("Toast Rapid Fire");
    }
    
    [ContextMenu("Test Toast/With Fluent API")]
    public void TestToastFluentAPI()
    {
        Log("Testing toast with fluent API...");
        // The constructor is given 2 and SetDuration(3f) is called after it, so how long the toast
        // stays up shows which value the request kept.
        ToastRequest toast = new ToastRequest("Fluent API Toast", 2f)
            .SetDuration(3f)
            .SetType(ToastType.Success);
        popupManager.ShowToast(toast);
        LogSuccess("Toast Fluent API");
    }
    
    [ContextMenu("Test Toast/Run Toast Tests")]
    public void RunToastTests()
    {
        Log("========== Running Toast Tests ==========");
        // Eight tests called in one frame; All Types Sequence and Rapid Fire are left out of this
        // suite.
        TestToastBasic();
        TestToastSuccess();
        TestToastError();
        TestToastWarning();
        TestToastInfo();
        TestToastCustomDuration();
        TestToastShortDuration();
        TestToastFluentAPI();
        Log("========== Toast Tests Complete ==========");
    }

    #endregion

    #region Helper Methods
    
    /// <summary>
    /// Unity calls Start only in play mode, so outside play mode a context-menu test uses the
    /// popupManager field exactly as assigned in the inspector.
    /// </summary>
    private void Start()
    {
        // Falls back to the first PopupManager in the scene when none is assigned; every test
        // assumes that after this the field is not null.
        if (popupManager == null)
        {
            // Returns null when the scene has no PopupManager, in which case the popup tests fail
            // on their first call.
            popupManager = FindFirstObjectByType<PopupManager>();
        }
        
        // The sound config is applied only when one is assigned, leaving the sound manager's
        // current config unchanged otherwise.
        if (soundConfig != null)
        {
            PopupSoundManager.Instance.SetConfig(soundConfig);
        }
    }
    
    private void Log(string message)
    {
        // Only informational lines are gated by this flag; pass and fail lines are always written.
        if (enableDetailedLogs)
        {
            // The [PopupTest] prefix marks these lines in the console among other logs.
            SelvoroLog.Log($"[PopupTest] {message}");
        }
    }
    
    private void LogSuccess(string testName)
    {
        // Every call adds to the total, so a test that calls this more than once, or runs more
        // than once, is counted each time.
        testsPassed++;
        // The testName is written as given, so the text shown is exactly what the test passed in.
        SelvoroLog.Log($"<color=green>[PASS]</color> {testName}");
    }
    
    private void LogFailure(string testName, string reason)
    {
        testsFailed++;
        // Logged as an error, with rich-text colour tags that the console renders.
        SelvoroLog.Error($"<color=red>[FAIL]</color> {testName}: {reason}");
    }
    
    private void LogTestSummary()
    {
        // Called only at the end of RunAllTestsRoutine; single menu tests never print a summary.
        SelvoroLog.Log("========== Test Summary ==========");
        SelvoroLog.Log($"<color=green>Passed: {testsPassed}</color>");
        SelvoroLog.Log($"<color=red>Failed: {testsFailed}</color>");
        // The total is passed plus failed, so tests that logged neither result are not included.
        SelvoroLog.Log($"Total: {testsPassed + testsFailed}");
        SelvoroLog.Log("==================================");
    }
    
    #endregion
    
    #region Run All Tests

    [ContextMenu("Run All Tests")]
    public void RunAllTests()
    {
        // Stops coroutines left over from earlier single tests so their delayed hides and late
        // pass or fail lines do not land in the middle of this run.
        StopAllCoroutines();
        StartCoroutine(RunAllTestsRoutine());
    }

    /// <summary>
    /// Runs every suite sequentially and performs a cleanup between them so stuck
    /// test popups (e.g. a loading that never hides) do not visually collide or
    /// break the next suite.
    /// </summary>
    private IEnumerator RunAllTestsRoutine()
    {
        // Counters are reset here only, so a full run reports just its own results; single
        // context-menu tests keep adding to whatever totals came before.
        testsPassed = 0;
        testsFailed = 0;

        Log("########## RUN ALL TESTS ##########");

        // The dialog, toast and notification suites return at once, so a fixed 0.5 second pause
        // follows each before the cleanup.
        RunDialogTests();
        yield return new WaitForSeconds(0.5f);
        yield return CleanupBetweenSuites();

        RunToastTests();
        yield return new WaitForSeconds(0.5f);
        yield return CleanupBetweenSuites();

        RunNotificationTests();
        yield return new WaitForSeconds(0.5f);
        yield return CleanupBetweenSuites();

        // The loading and banner suites yield on their own routines because their checks depend on
        // waits; the other suites return at once and are given a fixed 0.5 second pause instead.
        yield return StartCoroutine(RunLoadingTestsRoutine());
        yield return CleanupBetweenSuites();

        yield return StartCoroutine(RunBannerTestsRoutine());
        yield return CleanupBetweenSuites();

        RunPoolingTests();
        yield return new WaitForSeconds(0.5f);
        yield return CleanupBetweenSuites();

        RunSoundTests();
        yield return new WaitForSeconds(0.5f);
        yield return CleanupBetweenSuites();

        // Integration tests start coroutines that run well past this point, for example 1.5 + 3
        // seconds in the full flow, so some of their pass lines may be printed after the summary.
        RunIntegrationTests();
        // One second is given to the integration coroutines before the summary, less than most of
        // them need to finish.
        yield return new WaitForSeconds(1f);

        // The summary counts only the LogSuccess and LogFailure calls made so far; tests that pass
        // later from a coroutine or a click are not included in it.
        LogTestSummary();
    }

    /// <summary>
    /// Hides everything, then waits 0.7 seconds so hide transitions can finish before the next
    /// suite opens popups of its own.
    /// </summary>
    private IEnumerator CleanupBetweenSuites()
    {
        // Hides every popup type the manager tracks, including any dialogs still waiting from the
        // suite just run.
        popupManager.HideAllPopups();
        yield return new WaitForSeconds(0.7f);
    }
    
    #endregion
}
