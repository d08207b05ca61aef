using HarmonyLib;
using UnityEngine;

namespace Belvodex.DeezNuts
{
    /// <summary>
    /// Before a hit is dealt, let the sack decide which of the creature's colliders the hit counts for.
    /// </summary>
    [HarmonyPatch(typeof(Character), "Damage")]
    internal static class MeleeReach
    {
        private static void Prefix(Character __instance, HitData hit)
        {
            var spot = Sacks.Spot(__instance);
            // Nothing is changed when the creature has no spot or the hit already landed on it.
            if (spot == null || spot.m_collider == null || hit.m_hitCollider == spot.m_collider) return;

            var picked = Sacks.Pick(__instance, hit);
            NutsPlugin.Log.LogInfo("deez nuts: a hit on " + __instance.m_name + " took "
                + (hit.m_hitCollider != null ? hit.m_hitCollider.name : "nothing")
                + ", it counts for " + (picked != null ? picked.name : "nothing"));
            // The hit collider is overwritten even when Pick returns null.
            hit.m_hitCollider = picked;
        }
    }

    /// <summary>
    /// Flags a hit on the sack's weak spot before RPC_Damage, and sends the crit after it
    /// once the bonus was dealt.
    /// </summary>
    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    internal static class SweetSpot
    {
        public static Character Current;
        public static bool Applied;

        private static void Prefix(Character __instance, HitData hit)
        {
            // Both fields are reset on entry, so a flag left by an earlier call whose postfix
            // never ran cannot carry over.
            Current = null;
            Applied = false;
            var spot = __instance.GetWeakSpot(hit.m_weakSpot);
            // The weak spot is recognised only by the name "DeezNuts".
            if (spot != null && spot.name == "DeezNuts") Current = __instance;
        }

        private static void Postfix(Character __instance, HitData hit)
        {
            // The crit is sent only when ApplyDamage multiplied this same hit. A creature that was
            // already dead, or a hit that never reached ApplyDamage, sends nothing.
            if (Current == __instance && Applied) Net.Crit(__instance, hit);
            Current = null;
            Applied = false;
        }
    }

    /// <summary>Multiplies the damage of a hit on the sack.</summary>
    [HarmonyPatch(typeof(Character), "ApplyDamage")]
    internal static class SackDamage
    {
        private static void Prefix(Character __instance, HitData hit)
        {
            // Current is only set between the RPC_Damage prefix and postfix, so this applies only
            // to hits on the sack.
            if (SweetSpot.Current != __instance || __instance.IsDead()) return;
            var before = hit.GetTotalDamage();
            // Every damage type is multiplied. With Settings.Damage 3, a hit of 40 does 120.
            hit.m_damage.Modify(Settings.Damage);
            NutsPlugin.Log.LogInfo("deez nuts: a sack hit of " + before.ToString("0")
                + " damage does " + hit.GetTotalDamage().ToString("0")
                + ", " + __instance.GetMaxHealth().ToString("0") + " health");
            SweetSpot.Applied = true;
        }
    }

    /// <summary>Adds the sacks to each new scene.</summary>
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class AddOnScene
    {
        private static void Postfix(ZNetScene __instance) => Sacks.AddTo(__instance);
    }

    /// <summary>Starts the RPCs with each game.</summary>
    [HarmonyPatch(typeof(Game), "Start")]
    internal static class StartOnGame
    {
        /// <summary>
        /// Start calls Stop first, so a new game replaces the previous registrations.
        /// </summary>
        private static void Postfix() => Net.Start();
    }
}
