using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using FriendScrapStatues.Example;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace FriendScrapStatues.Tests;

/// <summary>
/// Loads the plug-in once for the run as BepInEx does, first without the bundle beside the DLL,
/// and starts the network manager, first without the Big bolt; the log of each step is kept.
/// </summary>
public sealed class PluginFixture
{
    /// <summary>
    /// Every Console write during the run lands here, and Run slices it so each step's log can be
    /// checked on its own.
    /// </summary>
    private readonly StringWriter console = new();

    public readonly string NoBundleLog, LoadLog, NoTemplateLog, AddLog;
    public readonly int PatchedWithoutBundle, PrefabsWithoutTemplate;
    public readonly (int, int) StatueValueAtStart;

    public PluginFixture()
    {
        Console.SetOut(console);
        // The plug-in looks for the bundle beside its DLL, so moving it aside makes the first load
        // miss it.
        string bundle = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location),
            "friendscrapstatues");
        File.Move(bundle, bundle + ".away");
        // The finally puts the bundle back even if the first load throws, so the second load finds
        // it.
        try {
            NoBundleLog = Run(Host.LoadPlugin);
            // Counted before the second load patches anything, so it shows only what the failed
            // load did.
            PatchedWithoutBundle = Harmony.GetAllPatchedMethods().Count();
        } finally {
            File.Move(bundle + ".away", bundle);
        }
        LoadLog = Run(Host.LoadPlugin);

        // A fresh NetworkManager with no prefabs is made the Singleton, and the first start runs
        // before Host.SetUp. The test that expects no Big bolt reads this object's prefab count.
        NetworkManager empty = NetworkManager.Singleton =
            new GameObject("NetworkManager").AddComponent<NetworkManager>();
        NoTemplateLog = Run(Host.StartNetwork);
        PrefabsWithoutTemplate = empty.NetworkConfig.Prefabs.Prefabs.Count;
        Host.SetUp();
        AddLog = Run(Host.StartNetwork);
        // Read right after the start, before any test spawns, because a spawn rewrites minValue
        // and maxValue: 375..526 here, 300..421 after a spawn at 0.5.
        Item statue = Host.Prefab("Dez Statue").itemProperties;
        StatueValueAtStart = (statue.minValue, statue.maxValue);
    }

    /// <summary>
    /// What the plug-in logs while the action runs.
    /// </summary>
    public string Run(Action action)
    {
        // Only text appended after this length is returned. For example, a buffer growing from 120
        // to 180 characters gives the last 60.
        int start = console.GetStringBuilder().Length;
        action();
        return console.ToString()[start..];
    }
}

public class PluginTests : IClassFixture<PluginFixture>
{
    private readonly PluginFixture fixture;

    public PluginTests(PluginFixture fixture) => this.fixture = fixture;

    [Fact]
    public void LoadsWithTheBundleAndAppliesThePatches()
    {
        Assert.Contains("[Info   :FriendScrapStatues] FriendScrapStatues 1.0.0 loaded.", fixture.LoadLog);
        // Patched methods are global Harmony state. After both loads, exactly these three names,
        // sorted, must be patched.
        Assert.Equal(new[] { "LateUpdate", "SpawnScrapInLevel", "Start" },
            Harmony.GetAllPatchedMethods().Select(m => m.Name).OrderBy(n => n));
    }

    [Fact]
    public void WithoutTheBundleLogsAnErrorAndPatchesNothing()
    {
        Assert.Contains("[Error  :FriendScrapStatues] Could not load asset bundle", fixture.NoBundleLog);
        // Zero shows that the missing bundle stops the load before any patch is applied.
        Assert.Equal(0, fixture.PatchedWithoutBundle);
    }

    [Fact]
    public void StartAddsBothItemsAsNetworkPrefabsAndToEveryLevel()
    {
        foreach (string name in new[] { "Dez Statue", "Nano Orb" }) {
            Assert.Contains($"Added scrap '{name}'.", fixture.AddLog);
            Item item = Host.Prefab(name).itemProperties;
            // Single rather than Contains: each level must hold exactly one entry for the item,
            // even though the network was started twice.
            Assert.All(StartOfRound.Instance.levels,
                level => Assert.Single(level.spawnableScrap, e => e.spawnableItem == item));
        }
    }

    [Fact]
    public void StartWithoutTheBigBoltLogsAnErrorAndAddsNothing()
    {
        Assert.Contains("Could not find the vanilla 'Big bolt' to copy.", fixture.NoTemplateLog);
        Assert.Equal(0, fixture.PrefabsWithoutTemplate);
    }

    [Fact]
    public void StatueHasTheFieldsOfItsDefinition()
    {
        GrabbableObject statue = Host.Prefab("Dez Statue");
        Item item = statue.itemProperties;
        Assert.Equal("Dez Statue", item.itemName);
        Assert.Equal("Dez Statue",
            statue.gameObject.GetComponentInChildren<ScanNodeProperties>(true).headerText);
        Assert.Equal(1f + 5f / 105f, item.weight, 4);
        // Uses the range captured at start, since the spawn tests change the live values.
        Assert.Equal((375, 526), fixture.StatueValueAtStart);
        Assert.Equal(0.26f, item.verticalOffset, 4);
        Assert.Equal(new Vector3(0.3f, 0.6f, 0.3f), statue.GetComponent<BoxCollider>().size);

        // The 2 m model, standing on its origin, is scaled to 0.6 m and centred.
        MeshRenderer model = Assert.Single(statue.gameObject.GetComponentsInChildren<MeshRenderer>(true));
        Assert.Same(model, statue.mainObjectRenderer);
        // Scale 0.3 turns the 2 m model into 0.6 m. Lowering it by half of that, 0.3, puts its
        // middle at the prefab's origin.
        Assert.Equal(0.3f, model.transform.localScale.y, 4);
        Assert.Equal(-0.3f, model.transform.localPosition.y, 4);
        Assert.Equal("dezstatuetexture", model.sharedMaterial.mainTexture.name);

        // The hash is private, so it is read through AccessTools. Netcode tells network prefabs
        // apart by it, so it must be nonzero and differ from the orb's.
        FieldInfo hash = AccessTools.Field(typeof(NetworkObject), "GlobalObjectIdHash");
        uint statueHash = (uint)hash.GetValue(statue.GetComponent<NetworkObject>());
        Assert.NotEqual(0u, statueHash);
        Assert.NotEqual(statueHash, hash.GetValue(Host.Prefab("Nano Orb").GetComponent<NetworkObject>()));
    }

    [Fact]
    public void TheBigBoltTemplateIsUnchanged()
    {
        // The new items are copied from this prefab, and these checks show the copying left its
        // name, material, LODGroup and scan text unchanged.
        GrabbableObject bolt = Host.Prefab("Big bolt");
        Assert.Equal("Big bolt", bolt.itemProperties.itemName);
        Assert.Equal("BoltMetal", bolt.GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.NotNull(bolt.GetComponent<LODGroup>());
        // Called without includeInactive, so the bolt's scan node must still be active.
        Assert.Equal("Big bolt", bolt.gameObject.GetComponentInChildren<ScanNodeProperties>().headerText);
    }

    [Fact]
    public void SpawnMeetsEachTargetSetsTheValueRangeAndRestoresTheTable()
    {
        RoundManager round = new GameObject("RoundManager").AddComponent<RoundManager>();
        // A value multiplier of 0.5 gives the statue range of 300..421 checked below.
        round.scrapValueMultiplier = 0.5f;
        foreach (SelectableLevel level in StartOfRound.Instance.levels) {
            // The rarities are saved to check that the patch puts the table back after its spawn.
            int[] before = level.spawnableScrap.Select(e => e.rarity).ToArray();
            round.currentLevel = level;
            string log = fixture.Run(round.SpawnScrapInLevel);

            // The mean of minScrap to maxScrap - 1. For example, min 8 and max 12 give (8 + 12 -
            // 1) / 2 = 9.5 scrap a day.
            float scrapPerDay = (level.minScrap + level.maxScrap - 1) / 2f;
            // Target days between spawns: a statue every 20/3 ≈ 6.67 days and an orb every 20.
            foreach ((string name, float days) in new[] { ("Dez Statue", 20f / 3f), ("Nano Orb", 20f) }) {
                Match odds = Regex.Match(log, $"{level.PlanetName}: {name} ([0-9.]+)% per scrap");
                float perScrap = float.Parse(odds.Groups[1].Value, CultureInfo.InvariantCulture) / 100f;
                // Inverts the logged odds: days = 1 / (chance per scrap × scrap per day), which
                // must lie within 2% of the target. For example, 1.05% and 9.5 scrap give 1 /
                // 0.09975 ≈ 10.0 days.
                Assert.InRange(1f / (perScrap * scrapPerDay), days * 0.98f, days * 1.02f);
            }
            Assert.Equal(before, level.spawnableScrap.Select(e => e.rarity));
        }
        Item statue = Host.Prefab("Dez Statue").itemProperties;
        Assert.Equal((300, 421), (statue.minValue, statue.maxValue));
    }

    [Fact]
    public void SpawnLeavesTheOddsWhenTheTargetsDoNotFit()
    {
        RoundManager round = new GameObject("RoundManager").AddComponent<RoundManager>();
        round.currentLevel = StartOfRound.Instance.levels[0];
        // Under one scrap a day, a statue every 6.7 days would outweigh all the vanilla scrap.
        round.scrapAmountMultiplier = 0.01f;
        // No "per scrap" line means the patch logged no odds for this level.
        Assert.DoesNotContain("per scrap", fixture.Run(round.SpawnScrapInLevel));
    }

    [Fact]
    public void HeldStatueTurnsWithTheCamera()
    {
        // Camera turned 90 degrees about the vertical axis and tilted 20 degrees down.
        GrabbableObject statue = Host.Hold(Host.Prefab("Dez Statue"), Quaternion.Euler(20f, 90f, 0f));
        Quaternion r = statue.transform.rotation;
        // The same view, turned a further 180 degrees about the camera's vertical axis.
        Assert.Equal(new[] { 0.1228f, 0.6964f, 0.1228f, -0.6964f }, new[] { r.x, r.y, r.z, r.w },
            (a, b) => Math.Abs(a - b) < 1e-3f);
    }

    [Fact]
    public void OnlyAHeldStatueIsTurned()
    {
        Quaternion camera = Quaternion.Euler(20f, 90f, 0f);
        // The orb is not a statue, so holding it leaves the identity rotation.
        Assert.Equal(Quaternion.identity, Host.Hold(Host.Prefab("Nano Orb"), camera).transform.rotation);

        GrabbableObject statue = Host.Hold(Host.Prefab("Dez Statue"), camera);
        // The statue is marked as not held and reset, then LateUpdate is run by hand, and the
        // patch must leave its rotation alone.
        statue.isHeld = false;
        statue.transform.rotation = Quaternion.identity;
        statue.LateUpdate();
        Assert.Equal(Quaternion.identity, statue.transform.rotation);
    }
}
