// Stand-in for Unity Netcode (Unity.Netcode): the network manager's prefab list and the
// NetworkObject's hash; nothing goes over a network.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode;

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager Singleton;

    public NetworkConfig NetworkConfig = new();

    public void AddNetworkPrefab(GameObject prefab) =>
        NetworkConfig.Prefabs.Prefabs.Add(new NetworkPrefab { Prefab = prefab });
}

public class NetworkConfig
{
    public NetworkPrefabs Prefabs = new();
}

public class NetworkPrefabs
{
    public List<NetworkPrefab> Prefabs = new();
}

public class NetworkPrefab
{
    public GameObject Prefab;
}

public class NetworkObject : MonoBehaviour
{
#pragma warning disable CS0169 // Set by reflection, as the plug-in does.
    private uint GlobalObjectIdHash;
#pragma warning restore CS0169
}
