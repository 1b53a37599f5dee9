/*
 * Constant strings for the plugin's GUID, name and version, readable from any code.
 */
namespace PlaguesOfDoom
{
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "lorneNor";
        public const string PLUGIN_NAME = "Plagues";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
