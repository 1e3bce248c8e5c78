namespace FriendScrapStatues;

// One of the scrap items this mod adds.
internal class ScrapDefinition
{
    /// <summary>
    /// Shown in game and on the scan node.
    /// </summary>
    public string Name = "";
    /// <summary>
    /// Also feeds the NetworkObject hash, so renaming it changes the item's network identity.
    /// </summary>
    public string AssetName = "";
    public string TextureName = "";

    // Credit range the item sells for.
    public int MinCredits;
    public int MaxCredits;

    /// <summary>
    /// Converted to item weight in ItemFactory.Build.
    /// </summary>
    public float Pounds;

    // Sets how often a facility contains one (see SpawnOddsPatch).
    public float AverageDaysBetween;

    public bool Conductive;

    // The model is scaled so its largest axis is this many meters.
    public float SizeMeters;

    // Names of files in the asset bundle. Empty keeps the vanilla sound.
    public string GrabSound = "";
    public string DropSound = "";

    // Keep the item upright while held, turned by HeldYaw degrees.
    public bool HoldUpright;
    /// <summary>
    /// Rotation around the vertical axis added to the camera's rotation.
    /// </summary>
    public float HeldYaw = 180f;

    /// <summary>
    /// Null until built; stays null if building fails.
    /// </summary>
    public Item Item;

    internal static readonly ScrapDefinition[] All = new ScrapDefinition[] {
        new ScrapDefinition {
            Name = "Dez Statue",
            AssetName = "dezstatue",
            TextureName = "dezstatuetexture",
            MinCredits = 150,
            MaxCredits = 210,
            Pounds = 5f,
            AverageDaysBetween = 20f / 3f,
            Conductive = false,
            SizeMeters = 0.6f,
            HoldUpright = true,
        },
        new ScrapDefinition {
            Name = "Nano Orb",
            AssetName = "nanoorb",
            TextureName = "nanoorbtexture",
            MinCredits = 160,
            MaxCredits = 220,
            Pounds = 7f,
            AverageDaysBetween = 20f,
            Conductive = true,
            SizeMeters = 0.35f,
        },
    };
}
