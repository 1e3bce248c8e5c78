using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace FriendScrapStatues;

// Keeps scrap marked HoldUpright turned with the holder's view while it is
// held, so it stays upright in the hand.
[HarmonyLib.HarmonyPatch(typeof(GrabbableObject), "LateUpdate")]
internal static class HoldUprightPatch
{
    /// <summary>
    /// Runs after the game's own LateUpdate, so this rotation replaces whatever the game set for
    /// the held item this frame.
    /// </summary>
    private static void Postfix(GrabbableObject __instance)
    {
        if (!__instance.isHeld || __instance.parentObject == null
            || __instance.playerHeldBy == null) {
            return;
        }
        // Only definitions already built have Item set, so an item whose build failed never
        // matches.
        ScrapDefinition def = ScrapDefinition.All.FirstOrDefault(
            d => d.HoldUpright && d.Item == __instance.itemProperties);
        if (def == null) {
            return;
        }

        // Follow the holder's camera, turned by the item's yaw.
        Quaternion view = __instance.playerHeldBy.gameplayCamera.transform.rotation;
        __instance.transform.rotation = view * Quaternion.Euler(0f, def.HeldYaw, 0f);
    }
}
