using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;

namespace FriendScrapStatues;

// Builds the new scrap items by copying the vanilla 'Big bolt' and swapping
// the model, texture, and item data.
internal static class ItemFactory
{
    /// <summary>
    /// Matched exactly against itemName among the registered network prefabs; if no prefab has this
    /// name, no scrap is added.
    /// </summary>
    private const string TemplateItemName = "Big bolt";

    // Lowered from half the model's height when setting the item's vertical offset.
    private const float GameFloorLift = 0.04f;

    /// <summary>
    /// Also marks creation as done; it stays null when the template is missing, so a later
    /// GameNetworkManager.Start tries again.
    /// </summary>
    private static GameObject TemplateHolder;

    // Runs after the game's network manager has started.
    [HarmonyLib.HarmonyPatch(typeof(GameNetworkManager), "Start")]
    private static class GameNetworkManagerStartPatch
    {
        private static void Postfix()
        {
            CreateAll();
        }
    }

    private static void CreateAll()
    {
        if (TemplateHolder != null) {
            return; // Already created this session.
        }

        NetworkManager nm = NetworkManager.Singleton;
        GrabbableObject template = nm.NetworkConfig.Prefabs.Prefabs.Select(
                p => p.Prefab == null
                    ? null
                    : p.Prefab.GetComponent<GrabbableObject>())
            .FirstOrDefault(g => g != null
                && g.itemProperties != null
                && g.itemProperties.itemName == TemplateItemName);
        if (template == null) {
            Plugin.Log.LogError(
                $"Could not find the vanilla '{TemplateItemName}' to copy. No scrap was added.");
            return;
        }

        // Inactive, hidden parent that keeps the copied prefabs alive across scenes.
        TemplateHolder = new GameObject("FriendScrapStatues_Templates");
        TemplateHolder.SetActive(false);
        TemplateHolder.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(TemplateHolder);

        // One failing definition is logged and skipped; the others are still added, and its Item
        // stays null.
        foreach (ScrapDefinition def in ScrapDefinition.All) {
            try {
                Item item = Build(def, template);
                nm.AddNetworkPrefab(item.spawnPrefab);
                // Rarity 1 is only a placeholder; SpawnOddsPatch sets the real rarity each round.
                Items.RegisterScrap(item, 1, Levels.LevelTypes.All);
                // Set only after registration succeeds, which is what the patches use to recognize
                // our items.
                def.Item = item;
                Plugin.Log.LogInfo($"Added scrap '{def.Name}'.");
            } catch (Exception ex) {
                Plugin.Log.LogError($"Failed to build '{def.Name}': {ex}");
            }
        }
    }

    private static Item Build(ScrapDefinition def, GrabbableObject template)
    {
        AssetBundle bundle = Plugin.Bundle;
        GameObject modelSource = bundle.LoadAsset<GameObject>(def.AssetName)
            ?? throw new Exception($"model '{def.AssetName}' is not in the asset bundle");
        // The shared mesh is used as is, so its bounds below are in the model's own units.
        Mesh mesh = modelSource.GetComponentInChildren<MeshFilter>()?.sharedMesh
            ?? throw new Exception($"model '{def.AssetName}' has no mesh");
        Texture2D texture = bundle.LoadAsset<Texture2D>(def.TextureName)
            ?? throw new Exception($"texture '{def.TextureName}' is not in the asset bundle");

        // Parenting under the inactive holder keeps the copy inactive, so its scripts don't start
        // on the template.
        GameObject prefab = UnityEngine.Object.Instantiate(template.gameObject,
            TemplateHolder.transform);
        prefab.name = def.AssetName;
        // Model size comes from the child built below, so the prefab itself stays at scale 1.
        prefab.transform.localScale = Vector3.one;

        // Unique NetworkObject hash, derived from the plugin id and asset name
        // so it stays the same across sessions.
        byte[] hashBytes = MD5.Create().ComputeHash(
            Encoding.UTF8.GetBytes("meldeLix.FriendScrapStatues" + def.AssetName));
        // The field is private in NetworkObject, so it is set by reflection; it must match on
        // every client for the spawn to resolve.
        HarmonyLib.AccessTools.Field(typeof(NetworkObject), "GlobalObjectIdHash")
            .SetValue(prefab.GetComponent<NetworkObject>(), BitConverter.ToUInt32(hashBytes, 0));

        // Copy of the template's material with our texture and no normal or mask maps.
        Material material = new Material(prefab.GetComponentInChildren<MeshRenderer>(true).sharedMaterial);
        material.name = def.AssetName;
        material.SetColor("_BaseColor", Color.white);
        material.SetTexture("_BaseColorMap", texture);
        material.mainTexture = texture;
        material.SetFloat("_Metallic", 0f);
        material.SetFloat("_Smoothness", 0.2f);
        material.SetTexture("_NormalMap", null);
        material.SetTexture("_MaskMap", null);
        material.DisableKeyword("_NORMALMAP");
        material.DisableKeyword("_MASKMAP");

        // Remove the template's renderers and LODs; our model replaces them.
        foreach (LODGroup g in prefab.GetComponentsInChildren<LODGroup>(true)) {
            // Destroyed before the renderers so no LODGroup is left pointing at removed renderers.
            UnityEngine.Object.DestroyImmediate(g);
        }
        foreach (MeshRenderer renderer in prefab.GetComponentsInChildren<MeshRenderer>(true)) {
            MeshFilter filter = renderer.GetComponent<MeshFilter>();
            UnityEngine.Object.DestroyImmediate(renderer);
            if (filter != null) {
                UnityEngine.Object.DestroyImmediate(filter);
            }
        }

        Bounds blenderBounds = mesh.bounds;
        // Example: a mesh 2 units on its largest axis with SizeMeters 0.6 gives scale 0.3.
        float scale = def.SizeMeters / Mathf.Max(blenderBounds.size.x, blenderBounds.size.y,
            blenderBounds.size.z);
        GameObject model = new GameObject("Model") { layer = prefab.layer };
        model.transform.SetParent(prefab.transform, false);
        model.transform.localScale = Vector3.one * scale;
        // Offsets by the scaled bounds center so the mesh is centered on the prefab's origin.
        model.transform.localPosition = -blenderBounds.center * scale;
        model.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer modelRenderer = model.AddComponent<MeshRenderer>();
        modelRenderer.sharedMaterial = material;

        // The pickup collider is fitted to the model.
        BoxCollider collider = prefab.GetComponent<BoxCollider>();
        if (collider != null) {
            collider.center = Vector3.zero;
            // Keeps each side at least 0.1 m so thin models can still be picked up.
            collider.size = Vector3.Max(blenderBounds.size * scale, Vector3.one * 0.1f);
        }

        // Copied so changing fields never alters the vanilla template's Item.
        Item item = UnityEngine.Object.Instantiate(template.itemProperties);
        item.name = def.AssetName;
        item.itemName = def.Name;
        item.spawnPrefab = prefab;
        item.isScrap = true;
        item.twoHanded = false;
        item.isConductiveMetal = def.Conductive;
        // Example: 5 pounds gives weight 1.0476; the game's weight is 1 plus a fraction per 105
        // pounds.
        item.weight = 1f + def.Pounds / 105f;
        // Initial value range; SpawnOddsPatch sets it again for each level's multiplier.
        SpawnOddsPatch.SetValueRange(def, item, multiplier : 0.4f);
        item.restingRotation = Vector3.zero;
        // Example: a 0.6 m tall model gives 0.3 - 0.04 = 0.26; never below zero.
        item.verticalOffset = Mathf.Max(0f,
            blenderBounds.size.y * scale / 2f - GameFloorLift);

        AudioClip grab = LoadSound(def.GrabSound);
        if (grab != null) {
            item.grabSFX = grab;
        }
        AudioClip drop = LoadSound(def.DropSound);
        if (drop != null) {
            item.dropSFX = drop;
        }

        GrabbableObject grabbable = prefab.GetComponent<GrabbableObject>();
        grabbable.itemProperties = item;
        grabbable.mainObjectRenderer = modelRenderer;

        // The scan node shows our name and sits at the item's center.
        ScanNodeProperties scanNode = prefab.GetComponentInChildren<ScanNodeProperties>(true);
        if (scanNode != null) {
            scanNode.headerText = def.Name;
            scanNode.transform.localPosition = Vector3.zero;
        }

        return item;
    }

    /// <summary>
    /// Returns null for an empty name or a missing asset; callers then keep the template's sound.
    /// </summary>
    private static AudioClip LoadSound(string name)
    {
        if (string.IsNullOrEmpty(name)) {
            return null;
        }
        AudioClip clip = Plugin.Bundle.LoadAsset<AudioClip>(name);
        if (clip == null) {
            Plugin.Log.LogWarning(
                $"Sound '{name}' is not in the asset bundle; using the default.");
        }
        return clip;
    }
}
