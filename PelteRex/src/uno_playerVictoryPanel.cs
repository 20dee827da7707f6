/*
 * Holds the name text, profile image and background image for one victory panel entry.
 */
using UnityEngine;
using RTLTMPro;
using UnityEngine.UI;

public class uno_playerVictoryPanel : MonoBehaviour
{

    public RTLTextMeshPro playername;
    public ProfileImage profile;
    public Image backscene;
}
