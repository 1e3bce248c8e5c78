/*
 * Prepares the game through Host, loads the plug-in and starts the network, then calls the patched
 * spawn once for every level at a value multiplier of 0.5. Every registered prefab except the Big
 * bolt is treated as a new item. For those items it prints their fields, each level's rarity table
 * after the spawn, and their rotation when held under a camera turned 90 degrees and tilted 20.
 */
using System;
using System.Linq;
using FriendScrapStatues.Example;
using UnityEngine;

// Runs the plug-in's four jobs as the game would, and prints what came back.
Host.SetUp();
Host.LoadPlugin();
Host.StartNetwork();

RoundManager round = new GameObject("RoundManager").AddComponent<RoundManager>();
round.scrapValueMultiplier = 0.5f;
foreach (SelectableLevel level in StartOfRound.Instance.levels) {
    round.currentLevel = level;
    round.SpawnScrapInLevel();
}

// The Big bolt is left out by name because it is the template the new items are copied from, not
// one of them.
GrabbableObject[] added = Host.Prefabs()
    .Where(g => g.itemProperties.itemName != "Big bolt")
    .ToArray();
Console.WriteLine($"\nNew items (value at multiplier {round.scrapValueMultiplier}):");
foreach (GrabbableObject g in added) {
    Item item = g.itemProperties;
    Console.WriteLine($"  {item.itemName}: weight {item.weight:0.0000}, value {item.minValue}..{item.maxValue}, "
        + $"vertical offset {item.verticalOffset:0.00}, collider {g.GetComponent<BoxCollider>().size}, "
        + $"scan node '{g.gameObject.GetComponentInChildren<ScanNodeProperties>(true).headerText}'");
}
Console.WriteLine("\nScrap tables after the spawn:");
foreach (SelectableLevel level in StartOfRound.Instance.levels) {
    Console.WriteLine($"  {level.PlanetName}: " + string.Join(", ",
        level.spawnableScrap.Select(e => $"{e.spawnableItem.itemName} {e.rarity}")));
}
Quaternion camera = Quaternion.Euler(20f, 90f, 0f);
Console.WriteLine($"\nHeld items, camera rotation {camera}:");
foreach (GrabbableObject g in added) {
    Console.WriteLine($"  {g.itemProperties.itemName}: rotation {Host.Hold(g, camera).transform.rotation}");
}
