using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace FriendScrapStatues.Example;

// Does the host's part, as the game and BepInEx would; the tests share it.
internal static class Host
{
    /// <summary>
    /// The network manager with the vanilla Big bolt prefab, and two levels with their vanilla
    /// scrap tables.
    /// </summary>
    internal static void SetUp()
    {
        Item bolt = Scrap("Big bolt");
        bolt.grabSFX = new AudioClip { name = "BoltGrab" };
        bolt.dropSFX = new AudioClip { name = "BoltDrop" };
        GameObject prefab = new GameObject("BigBolt");
        prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh {
            bounds = new Bounds(Vector3.zero, new Vector3(0.3f, 0.8f, 0.3f)),
        };
        prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "BoltMetal" };
        prefab.AddComponent<LODGroup>();
        prefab.AddComponent<BoxCollider>();
        prefab.AddComponent<NetworkObject>();
        prefab.AddComponent<GrabbableObject>().itemProperties = bolt;
        bolt.spawnPrefab = prefab;
        GameObject scanNode = new GameObject("ScanNode");
        scanNode.transform.SetParent(prefab.transform, false);
        scanNode.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        scanNode.AddComponent<ScanNodeProperties>().headerText = bolt.itemName;

        NetworkManager.Singleton = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        NetworkManager.Singleton.AddNetworkPrefab(prefab);
        Item axle = Scrap("Large axle");
        Item sheet = Scrap("Metal sheet");
        StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        StartOfRound.Instance.levels = new[] {
            Level("41 Experimentation", 8, 12, (bolt, 40), (axle, 30), (sheet, 30)),
            Level("85 Rend", 12, 16, (bolt, 20), (axle, 50), (sheet, 10)),
        };
    }

    private static Item Scrap(string name) => new Item { name = name, itemName = name, isScrap = true };

    private static SelectableLevel Level(string name, int minScrap, int maxScrap,
        params (Item Item, int Rarity)[] table)
    {
        return new SelectableLevel {
            PlanetName = name,
            minScrap = minScrap,
            maxScrap = maxScrap,
            spawnableScrap = table
                .Select(t => new SpawnableItemWithRarity { spawnableItem = t.Item, rarity = t.Rarity })
                .ToList(),
        };
    }

    /// <summary>
    /// Loads the plug-in as BepInEx does.
    /// </summary>
    internal static void LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    internal static void StartNetwork() =>
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().Start();

    /// <summary>
    /// The scrap among the network prefabs.
    /// </summary>
    internal static IEnumerable<GrabbableObject> Prefabs() =>
        NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs
            .Select(p => p.Prefab.GetComponent<GrabbableObject>());

    /// <summary>
    /// The network prefab of the item with this name, or null.
    /// </summary>
    internal static GrabbableObject Prefab(string itemName) =>
        Prefabs().FirstOrDefault(g => g.itemProperties.itemName == itemName);

    /// <summary>
    /// Spawns a copy of the prefab, puts it in the hand of a player whose camera has this rotation,
    /// and runs its LateUpdate.
    /// </summary>
    internal static GrabbableObject Hold(GrabbableObject prefab, Quaternion camera)
    {
        GrabbableObject item = Object.Instantiate(prefab.gameObject).GetComponent<GrabbableObject>();
        PlayerControllerB player = new GameObject("Player").AddComponent<PlayerControllerB>();
        player.gameplayCamera = new GameObject("Camera").AddComponent<Camera>();
        player.gameplayCamera.transform.rotation = camera;
        item.isHeld = true;
        item.parentObject = player.transform;
        item.playerHeldBy = player;
        item.LateUpdate();
        return item;
    }
}
