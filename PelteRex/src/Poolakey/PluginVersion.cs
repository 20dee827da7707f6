/*
 * Holds the plugin's version as a number and as a display string.
 */
namespace Poolakey
{
    public class PluginVersion
    {
        public const int VersionInt = 1;
        public const string VersionString = "1.0.0-alpha01";
    }
}
