/*
 * Loads the asset bundle from the plugin's own folder when BepInEx wakes the plugin, then applies
 * the assembly's Harmony patches; if loading fails, nothing is patched and no scrap is added.
 */
using System.IO;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace FriendScrapStatues;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
[BepInDependency("evaisa.lethallib")]
public class Plugin : BaseUnityPlugin
{
    private const string BundleFileName = "friendscrapstatues";

    internal static ManualLogSource Log;
    internal static AssetBundle Bundle;

    private void Awake()
    {
        Log = Logger;
        string path = Path.Combine(Path.GetDirectoryName(Info.Location), BundleFileName);
        Bundle = AssetBundle.LoadFromFile(path);
        if (Bundle == null) {
            Log.LogError($"Could not load asset bundle at {path}. The mod will not add any scrap.");
            return;
        }

        // Patching waits for the bundle because the item builder reads Bundle.
        new Harmony(MyPluginInfo.PLUGIN_GUID).PatchAll();
        Log.LogInfo($"{MyPluginInfo.PLUGIN_NAME} {MyPluginInfo.PLUGIN_VERSION} loaded.");
    }
}
