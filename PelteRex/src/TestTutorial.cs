/*
 * Debug trigger that starts the tutorial named by tutorialID. It fires when startKey is pressed,
 * or once after autoStartDelay seconds if autoStartOnAwake is set. If no TutorialManager exists,
 * it logs an error instead.
 */
using UnityEngine;

public class TestTutorial : MonoBehaviour
{
	[Header("Test Settings")]
	[SerializeField] private string tutorialID = "welcome";
	[SerializeField] private KeyCode startKey = KeyCode.T;
	/// <summary>
	/// Checked in Start, so the delay counts from Start.
	/// </summary>
	[SerializeField] private bool autoStartOnAwake = false;
	[SerializeField] private float autoStartDelay = 2f;

	private void Start()
	{
		if (autoStartOnAwake)
		{
			Invoke(nameof(StartTutorial), autoStartDelay);
		}
	}

	private void Update()
	{
		if (Input.GetKeyDown(startKey))
		{
			StartTutorial();
		}
	}

	public void StartTutorial()
	{
		if (!ValidateTutorialManager()) return;

		SelvoroLog.Log($"Starting tutorial: {tutorialID}");
		TutorialManager.Instance.StartTutorial(tutorialID);
	}

	private bool ValidateTutorialManager()
	{
		if (TutorialManager.Instance == null)
		{
			SelvoroLog.Error("TutorialManager.Instance is null! Make sure TutorialManager is in the scene.");
			return false;
		}
		return true;
	}
}
