/*
 * Spins an arrow to reveal the first player. It turns several full circles, easing out, to the
 * target seat's setTurnDirection, then waits a second, plays the start sound, deals the network's
 * player cards through the manager and hides itself.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class ShelemUISetTurn : MonoBehaviour
{
    #region Values
    private (float, float, float, float) ArrowRutationForSelectingPlayer = (-1f, -270f, -180f, -90f);
    [Header("ForRotation")]
    public RectTransform Arrow;
    private float TargetDirection;
    #endregion
    public void StartRotation(byte FirstTurn)
    {
        this.gameObject.SetActive(true);
        _CalculateAmountOfArrowRotation(FirstTurn);
    }

    #region rotate
    private IEnumerator EndPanel()
    {
        yield return new WaitForSeconds(1f);
        ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.startTurnSound);
        ShelemUIManager.Instance.BraodCastStartCards(ShelemUIManager.Instance.network.playersCards);
        this.gameObject.SetActive(false);
    }

    private void _CalculateAmountOfArrowRotation(byte FirstTurn)
    {
        SelvoroLog.Log($"{ArrowRutationForSelectingPlayer.Item1} | {ArrowRutationForSelectingPlayer.Item2}");

        // The int overload of Range excludes its maximum, so this gives 5 or 6 extra full turns.
        int RandomNumberOfTurns = UnityEngine.Random.Range(5, 7);

        TargetDirection = ShelemUIManager.Instance.players.Find(p => p.id == FirstTurn).setTurnDirection;

        SelvoroLog.Log($"!!TargetPosition = {TargetDirection}| Turn = {FirstTurn}");

        // Example: a setTurnDirection of -90 with 5 turns gives -1890, which ends at the same
        // visual angle after the 2 s spin.
        TargetDirection += (-360) * (RandomNumberOfTurns);

        // Reset to identity first because WorldAxisAdd adds to the current rotation; otherwise the
        // arrow would end offset by the previous spin.
        Arrow.rotation = Quaternion.identity;
        Vector3 targetRot = new Vector3(Arrow.rotation.x, Arrow.rotation.y, TargetDirection);

        Arrow.DORotate(targetRot, 2, RotateMode.WorldAxisAdd).SetEase(Ease.OutCirc).OnComplete(() =>
        {
            StartCoroutine(EndPanel());
        });

        SelvoroLog.Log($"!!Last TargetPosition = {TargetDirection}");

    }
    #endregion


    #region For Test 
    [ContextMenu("Test")]
    public void Test()
    {
        Arrow.rotation = Quaternion.identity;
        StartRotation((byte)Random.Range(0, 4));
    }
    #endregion
}
