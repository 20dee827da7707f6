/*
 * Exposes a bug category button's Button, icon Image and name Text for other scripts to configure.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReportBugCategoryButton : MonoBehaviour
{
	[Space(20)]
	[Header("Button")]
	public Button reportBugCategoryButton;

	[Space(20)]
	[Header("GameIconImage")]
	public Image reportBugCategoryButtonImage;

	[Space(20)]
	[Header("Name Text")]
	public Text reportBugCategoryButtonNameText;
}
