/*
 * Constants naming the plugin, used for its BepInEx registration, Harmony id and log.
 */
namespace FriendScrapStatues;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "meldeLix.FriendScrapStatues";
    public const string PLUGIN_NAME = "FriendScrapStatues";
    public const string PLUGIN_VERSION = "1.0.0";
}
