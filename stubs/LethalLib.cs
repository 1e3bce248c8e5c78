// Replacement for LethalLib's modules, which no registry serves: registers scrap on the game's levels.
namespace LethalLib.Modules;

public static class Items
{
    /// <summary>
    /// Adds the item at this rarity to the scrap table of every level of the game.
    /// </summary>
    public static void RegisterScrap(Item spawnableItem, int rarity, Levels.LevelTypes levelFlags)
    {
        foreach (SelectableLevel level in StartOfRound.Instance.levels) {
            level.spawnableScrap.Add(new SpawnableItemWithRarity { spawnableItem = spawnableItem, rarity = rarity });
        }
    }
}

public static class Levels
{
    /// <summary>
    /// Only All is used, so it is the only one here.
    /// </summary>
    public enum LevelTypes { All }
}
