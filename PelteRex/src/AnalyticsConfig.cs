/*
 * Editor-created asset whose two flags pick which analytics backends get initialized.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AnalyticsConfig", menuName = "Configs/Analytics Config")]
public class AnalyticsConfig : ScriptableObject
{
    public bool enableMetabase = false;
    public bool enableGameAnalytics = true;
}
