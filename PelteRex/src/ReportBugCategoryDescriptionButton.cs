/*
 * Exposes a category description button's Button and Text for other scripts to fill in.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReportBugCategoryDescriptionButton : MonoBehaviour
{
	[Space(20)]
	[Header("Button")]
	public Button reportBugCategoryDescriptionButton;

	[Space(20)]
	[Header("Description Text")]
	public Text reportBugCategoryDescriptionTextButton;
}
