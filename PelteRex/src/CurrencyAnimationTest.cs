/*
 * Keyboard-driven harness for currency fly animations through the CurrencyAnimationManager
 * singleton. Space plays the configured test, C, D and T play coin, diamond and ticket bursts from
 * the mouse, R picks random values and Y targets a custom destination. Each path returns early
 * when no manager instance exists. Only the Space and Y paths pass OnAnimationComplete, so only
 * they raise the local balance, and later runs start from the raised value.
 */
using UnityEngine;

/// <summary>
/// Test script for Currency Animation System.
/// </summary>
public class CurrencyAnimationTest : MonoBehaviour
{
    [Header("Test Settings")] [SerializeField]
    private CurrencyType testCurrencyType;

    [SerializeField] private int testIconCount = 10;
    [SerializeField] private int testTotalAmount = 500;
    /// <summary>
    /// Starting balance passed to every animation call; OnAnimationComplete raises it.
    /// </summary>
    [SerializeField] private int currentPlayerCurrency = 1000;

    [SerializeField] private RectTransform uiSpawnSource;

    [Header("Test Modes")] [SerializeField]
    private bool useWorldPosition = true;

    /// <summary>
    /// Spawn point for TestAnimation in world mode, and the fallback spawn point in
    /// TestCustomTargetAnimation when there is no main camera.
    /// </summary>
    [SerializeField] private Vector3 worldSpawnPosition = Vector3.zero;

    [Header("Custom Target Test")] [SerializeField]
    private RectTransform customTarget;

    /// <summary>
    /// When this is set, it takes priority over customTarget in TestCustomTargetAnimation.
    /// </summary>
    [SerializeField] private CurrencyTargetUI customTargetUI;

    private void Update()
    {
        // Keys are checked independently, so pressing several in one frame starts several
        // animations.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            TestAnimation();
        }

        if (Input.GetKeyDown(KeyCode.C))
        {
            TestCoinAnimation();
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            TestDiamondAnimation();
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            TestTicketAnimation();
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            TestRandomAnimation();
        }

        if (Input.GetKeyDown(KeyCode.Y))
        {
            TestCustomTargetAnimation();
        }
    }

    private void TestAnimation()
    {
        if (CurrencyAnimationManager.Instance == null)
        {
            SelvoroLog.Error("CurrencyAnimationManager not found!");
            return;
        }

        // World mode spawns from the fixed worldSpawnPosition; UI mode needs uiSpawnSource and
        // logs an error without it.
        if (useWorldPosition)
        {
            CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos(
                testCurrencyType,
                worldSpawnPosition,
                testIconCount,
                testTotalAmount,
                currentPlayerCurrency,
                OnAnimationComplete
            );
        }
        else
        {
            if (uiSpawnSource == null)
            {
                SelvoroLog.Error("UI Spawn Source not assigned!");
                return;
            }


            CurrencyAnimationManager.Instance.PlayFromUiRectToDefaultCurrencyPos(
                testCurrencyType,
                uiSpawnSource,
                testIconCount,
                testTotalAmount,
                currentPlayerCurrency,
                OnAnimationComplete
            );
        }

        SelvoroLog.Log($"Started {testCurrencyType} animation: {testIconCount} icons, {testTotalAmount} total amount");
    }

    private void TestCoinAnimation()
    {
        if (CurrencyAnimationManager.Instance == null)
        {
            return;
        }

        // No completion callback is passed here, so currentPlayerCurrency stays unchanged after
        // these bursts.
        CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos(
            CurrencyType.Coin,
            Camera.main.ScreenToWorldPoint(Input.mousePosition),
            15,
            750,
            currentPlayerCurrency
        );
    }

    private void TestDiamondAnimation()
    {
        if (CurrencyAnimationManager.Instance == null)
        {
            return;
        }


        CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos(
            CurrencyType.Diamond,
            Camera.main.ScreenToWorldPoint(Input.mousePosition),
            8,
            400,
            currentPlayerCurrency);
    }

    private void TestTicketAnimation()
    {
        if (CurrencyAnimationManager.Instance == null)
        {
            return;
        }

        CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos(
            CurrencyType.Ticket,
            Camera.main.ScreenToWorldPoint(Input.mousePosition),
            8,
            400,
            currentPlayerCurrency
        );
    }

    private void TestRandomAnimation()
    {
        if (CurrencyAnimationManager.Instance == null)
        {
            return;
        }

        // Integer Random.Range excludes the maximum, so the index runs from 0 to the value count
        // minus one; the cast relies on the enum values being numbered from zero in order.
        CurrencyType randomType = (CurrencyType)Random.Range(0, System.Enum.GetValues(typeof(CurrencyType)).Length);

        // The upper bounds are exclusive: 5 to 19 icons and an amount of 100 to 999.
        int randomIconCount = Random.Range(5, 20);
        int randomAmount = Random.Range(100, 1000);

        // A z of 10 places the converted point 10 units in front of the camera.
        Vector3 randomPos = Camera.main.ScreenToWorldPoint(new Vector3(
            Random.Range(0, Screen.width),
            Random.Range(0, Screen.height),
            10f
        ));
        CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos(
            randomType,
            randomPos,
            randomIconCount,
            randomAmount,
            currentPlayerCurrency
        );

        SelvoroLog.Log($"Random test: {randomType}, {randomIconCount} icons, {randomAmount} amount");
    }

    private void TestCustomTargetAnimation()
    {
        if (CurrencyAnimationManager.Instance == null)
        {
            return;
        }

        Vector3 spawnPosition = Camera.main != null
            ? Camera.main.ScreenToWorldPoint(Input.mousePosition)
            : worldSpawnPosition;

        if (customTargetUI != null)
        {
            // This path flies from the camera transform, or from this object when there is no main
            // camera, so spawnPosition is used only by the rect path below.
            CurrencyAnimationManager.Instance.PlayFromTransformToTargetTransform(
                testCurrencyType,
                Camera.main != null ? Camera.main.transform : transform,
                customTargetUI.transform,
                testIconCount,
                testTotalAmount,
                currentPlayerCurrency,
                OnAnimationComplete
            );
            return;
        }

        if (customTarget != null)
        {
            CurrencyAnimationManager.Instance.PlayFromTransformToTargetRect(
                testCurrencyType,
                spawnPosition,
                customTarget,
                testIconCount,
                testTotalAmount,
                currentPlayerCurrency,
                OnAnimationComplete
            );
            return;
        }

        SelvoroLog.Error("Assign customTarget or customTargetUI to test custom destination APIs.");
    }

    private void OnAnimationComplete()
    {
        SelvoroLog.Log("Animation completed!");

        // Adds the whole total once per completion; with the defaults, 1000 becomes 1500.
        currentPlayerCurrency += testTotalAmount;
    }
}
