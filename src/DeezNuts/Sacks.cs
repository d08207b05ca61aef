using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Belvodex.DeezNuts
{
    /// <summary>Gives every troll prefab a sack, a weak spot, and tells where it is.</summary>
    public static class Sacks
    {
        /// <summary>The name of the sack's GameObject, and so of its weak spot.</summary>
        public const string Name = "DeezNuts";

        private const string Troll = "Troll";

        /// <summary>How far from the sack a hit still counts for it.</summary>
        private const float Reach = 0.8f;

        /// <summary>Between the legs, in the creature's own space.</summary>
        internal static readonly Vector3 Place = new(0f, 1.2f, 0.1f);

        /// <summary>One sack mesh per hairiness, made once.</summary>
        private static readonly Dictionary<float, Mesh> meshes = new();

        public static void AddTo(ZNetScene scene)
        {
            if (scene == null) return;
            // A scene that wakes again holds the same prefabs, which already carry their sack.
            foreach (var creature in Trolls(scene).Where(creature => Spot(creature) == null))
            {
                var material = creature.gameObject.GetComponentInChildren<MeshRenderer>()?.sharedMaterial;
                var sack = new GameObject(Name);
                sack.transform.parent = creature.transform;
                sack.transform.localPosition = Place;
                sack.AddComponent<MeshFilter>().sharedMesh = MeshFor(Settings.Hairiness);
                sack.AddComponent<MeshRenderer>().sharedMaterial = material;
                var spot = sack.AddComponent<WeakSpot>();
                spot.m_collider = sack.AddComponent<SphereCollider>();
                creature.m_weakSpots = creature.m_weakSpots.Append(spot).ToArray();
                sack.AddComponent<Swing>();
            }
        }

        public static void RemoveFrom(ZNetScene scene)
        {
            if (scene == null) return;
            foreach (var creature in Trolls(scene))
            {
                var spot = Spot(creature);
                if (spot == null) continue;
                creature.m_weakSpots = creature.m_weakSpots.Where(other => other != spot).ToArray();
                Object.Destroy(spot.gameObject);
            }
        }

        private static IEnumerable<Character> Trolls(ZNetScene scene) => scene.m_prefabs
            .Where(prefab => prefab != null && prefab.name == Troll)
            .Select(prefab => prefab.GetComponent<Character>())
            .Where(creature => creature != null);

        /// <summary>The creature's sack, or null.</summary>
        public static WeakSpot Spot(Character creature) =>
            creature.m_weakSpots.FirstOrDefault(spot => spot != null && spot.name == Name);

        /// <summary>The sack's collider for a hit within reach of it, else the collider the hit took.</summary>
        public static Collider Pick(Character creature, HitData hit)
        {
            var spot = Spot(creature);
            return Vector3.Distance(hit.m_point, spot.transform.position) <= Reach ? spot.m_collider : hit.m_hitCollider;
        }

        /// <summary>The sack mesh whose hair, part 1, keeps that share of its triangles.</summary>
        internal static Mesh MeshFor(float hairiness)
        {
            if (meshes.TryGetValue(hairiness, out var mesh)) return mesh;
            mesh = Object.Instantiate(Models.Load("sack"));
            var hair = mesh.GetTriangles(1);
            // Whole triangles only, three indices each.
            mesh.SetTriangles(hair.Take((int)(hair.Length / 3 * hairiness) * 3).ToArray(), 1);
            return meshes[hairiness] = mesh;
        }

        /// <summary>Destroy the sack meshes at unload.</summary>
        public static void ClearMeshes()
        {
            foreach (var mesh in meshes.Values) Object.Destroy(mesh);
            meshes.Clear();
        }
    }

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
            if (spot != null && spot.name == Sacks.Name) Current = __instance;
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
