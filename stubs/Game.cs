// Stand-in for the game's own types (the global namespace of its assembly): their fields only.
// The patched methods are empty and never inlined, so the plug-in's patches run when they are called.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public GameObject spawnPrefab;
    public bool isScrap;
    public bool twoHanded;
    public bool isConductiveMetal;
    public float weight = 1f;
    public int minValue;
    public int maxValue;
    public Vector3 restingRotation;
    public float verticalOffset;
    public AudioClip grabSFX;
    public AudioClip dropSFX;
}

public class GrabbableObject : MonoBehaviour
{
    public Item itemProperties;
    public MeshRenderer mainObjectRenderer;
    public bool isHeld;
    public Transform parentObject;
    public PlayerControllerB playerHeldBy;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate() { }
}

public class PlayerControllerB : MonoBehaviour
{
    public Camera gameplayCamera;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
}

public class GameNetworkManager : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }
}

public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public int minScrap;
    public int maxScrap;
    public List<SpawnableItemWithRarity> spawnableScrap = new();
}

public class RoundManager : MonoBehaviour
{
    public SelectableLevel currentLevel;
    public float scrapAmountMultiplier = 1f;
    public float scrapValueMultiplier = 1f;

    /// <summary>
    /// Empty here. In the game this method spawns the level's scrap, drawn from spawnableScrap by
    /// rarity, so here only the plug-in's patch does anything.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnScrapInLevel() { }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;

    public SelectableLevel[] levels;
}
