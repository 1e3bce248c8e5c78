using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FriendScrapStatues;

// Sets how often each facility spawns our scrap (see ScrapDefinition.All) and
// pins its credit range. Scrap is picked by relative rarity, so our rarities
// are sized against the rest of the level's scrap table for the round.
[HarmonyLib.HarmonyPatch(typeof(RoundManager), "SpawnScrapInLevel")]
internal static class SpawnOddsPatch
{
    /// <summary>
    /// Rarities are scaled by 100 so our small shares can round to whole numbers without much
    /// error.
    /// </summary>
    private const int Precision = 100;

    /// <summary>
    /// Holds each entry's unscaled rarity so it can be restored after the spawn.
    /// </summary>
    private static readonly Dictionary<SpawnableItemWithRarity, int> OriginalRarities = new();

    private static void Prefix(RoundManager __instance)
    {
        // Undoes any scaling left over from an earlier round before scaling again.
        RestoreRarities();

        SelectableLevel level = __instance.currentLevel;
        if (level == null) {
            return;
        }

        List<(SpawnableItemWithRarity Entry, ScrapDefinition Def)> ours = level.spawnableScrap.Select(
            entry => (Entry: entry,
                Def: ScrapDefinition.All.FirstOrDefault(d => d.Item != null && d.Item == entry.spawnableItem)))
            .Where(x => x.Def != null)
            .ToList();
        if (ours.Count == 0) {
            return;
        }

        // Mean of a range treated as minScrap to maxScrap - 1, times the round's multiplier.
        float usualScrapCount = (level.minScrap + level.maxScrap - 1) / 2f
            * __instance.scrapAmountMultiplier;
        int vanillaRarity = level.spawnableScrap.Where(
                e => ours.All(o => o.Entry != e))
            .Sum(e => e.rarity) * Precision;
        if (usualScrapCount <= 0f || vanillaRarity <= 0) {
            return;
        }

        Dictionary<SpawnableItemWithRarity, float> share = ours.ToDictionary(
            o => o.Entry,
            o => 1f / (o.Def.AverageDaysBetween * usualScrapCount));
        float totalShare = share.Values.Sum();
        // Our rarities must be a fraction below 1 of the total, or vanilla's weight cannot stay
        // the rest.
        if (totalShare >= 1f) {
            return; // The targets don't fit alongside vanilla scrap.
        }

        foreach (SpawnableItemWithRarity entry in level.spawnableScrap) {
            OriginalRarities[entry] = entry.rarity;
            entry.rarity *= Precision;
        }

        // Total rarity so that vanilla's weight is exactly 1 - totalShare of it; each share times
        // this is that item's rarity.
        float perUnitRarity = vanillaRarity / (1f - totalShare);
        foreach ((SpawnableItemWithRarity entry, ScrapDefinition def) in ours) {
            // Rarities are whole numbers; keep at least 1 so the item can still spawn.
            entry.rarity = Mathf.Max(1,
                Mathf.RoundToInt(share[entry] * perUnitRarity));
            SetValueRange(def, def.Item, __instance.scrapValueMultiplier);
        }

        int totalRarity = vanillaRarity
            + ours.Sum(o => o.Entry.rarity);
        foreach ((SpawnableItemWithRarity entry, ScrapDefinition def) in ours) {
            float perScrap = (float)entry.rarity / totalRarity;
            Plugin.Log.LogInfo($"{level.PlanetName}: {def.Name} {100f * perScrap:0.000}% per scrap, "
                + $"~{usualScrapCount:0.#} scrap/day "
                + $"= one every {1f / (perScrap * usualScrapCount):0.0} days "
                + $"(target {def.AverageDaysBetween:0.0}).");
        }
    }

    /// <summary>
    /// Restores the table after spawning so the level's stored rarities are never left scaled.
    /// </summary>
    private static void Postfix() => RestoreRarities();

    private static void RestoreRarities()
    {
        foreach (KeyValuePair<SpawnableItemWithRarity, int> pair in OriginalRarities) {
            pair.Key.rarity = pair.Value;
        }
        OriginalRarities.Clear();
    }

    internal static void SetValueRange(ScrapDefinition def, Item item, float multiplier)
    {
        if (multiplier <= 0f) {
            return;
        }
        // The item's value range is divided by the level's value multiplier so
        // the final value lands in MinCredits..MaxCredits.
        item.minValue = Mathf.CeilToInt(def.MinCredits / multiplier);
        // The +1 assumes an exclusive upper bound. Example: multiplier 0.4 and 150..210 gives
        // 375..526.
        item.maxValue = Mathf.FloorToInt(def.MaxCredits / multiplier) + 1;
    }
}
