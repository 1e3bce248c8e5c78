// Stand-in for BepInEx, the host that loads the plug-in: its plug-in base, attributes and log.
using System;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

public class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        BepInPlugin plugin = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Logger = new ManualLogSource(plugin.Name);
        // Unlike BepInEx, whose PluginInfo also carries the plug-in's metadata and instance, only
        // Location is filled in here, and no Config is made.
        Info = new PluginInfo { Location = GetType().Assembly.Location };
    }

    protected ManualLogSource Logger { get; }
    public PluginInfo Info { get; }
}

public class PluginInfo
{
    /// <summary>
    /// The plug-in's DLL.
    /// </summary>
    public string Location;
}

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }

    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public BepInDependency(string DependencyGUID) => this.DependencyGUID = DependencyGUID;

    public string DependencyGUID { get; }
}
