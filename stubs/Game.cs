// A stand-in for the game's classes that the mod calls, in the global namespace as the game has
// them: creatures take hits, the scene keeps prefabs, RPCs go round in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The patched methods keep their names and their parameter `hit`.</summary>
public class Character : MonoBehaviour
{
    private static long lastId;
    private ZDOID id;
    public string m_name = "";
    public int m_level = 1;
    public float m_health = 100f, m_maxHealth = 100f;
    public WeakSpot[] m_weakSpots = new WeakSpot[0];
    public EffectList m_hitEffects = new(), m_critHitEffects = new();

    protected void Awake() => id = new ZDOID(++lastId);
    public ZDOID GetZDOID() => id;
    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public bool IsDead() => m_health <= 0f;
    public WeakSpot GetWeakSpot(int index) => index >= 0 && index < m_weakSpots.Length ? m_weakSpots[index] : null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        hit.m_weakSpot = Array.FindIndex(m_weakSpots, spot => spot.m_collider == hit.m_hitCollider);
        // Here the hit reaches RPC_Damage in the same call; the game's Character.Damage instead
        // sends it as an RPC through the creature's network view.
        RPC_Damage(hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(HitData hit)
    {
        if (!IsDead()) ApplyDamage(hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyDamage(HitData hit) => m_health -= hit.GetTotalDamage();
}

public class Player : Character { public static Player m_localPlayer; }

public class BaseAI : MonoBehaviour { public EffectList m_idleSound = new(); }

public class WeakSpot : MonoBehaviour { public Collider m_collider; }

public class HitData
{
    public Vector3 m_point, m_dir;
    public Collider m_hitCollider;
    public int m_weakSpot = -1;
    public DamageTypes m_damage;
    public float GetTotalDamage() => m_damage.m_blunt + m_damage.m_slash;
}

public struct DamageTypes
{
    public float m_blunt, m_slash;

    public void Modify(float multiplier)
    {
        m_blunt *= multiplier;
        m_slash *= multiplier;
    }
}

public class EffectList
{
    public GameObject[] m_effectPrefabs = new GameObject[0];
    public bool HasEffects() => m_effectPrefabs.Length > 0;

    /// <summary>
    /// This stub puts every copy at point and ignores rotation, parent, scale, variant and data, so
    /// tests see no effect turned or parented; the game's EffectList.Create spawns each prefab with
    /// the given rotation.
    /// </summary>
    public GameObject[] Create(Vector3 point, Quaternion rotation, Transform parent = null, float scale = 1f,
        int variant = -1, object data = null) => m_effectPrefabs.Select(prefab =>
    {
        var effect = Object.Instantiate(prefab);
        effect.transform.position = point;
        return effect;
    }).ToArray();
}

public class ZSFX : MonoBehaviour
{
    public AudioClip[] m_audioClips = new AudioClip[0];
    public float m_maxVol = 1f, m_minPitch = 1f, m_maxPitch = 1f;
}

public readonly record struct ZDOID(long id);

public class ZNet
{
    public static ZNet instance;
    public bool m_isServer, m_isDedicated;
    public bool IsServer() => m_isServer;
    public bool IsDedicated() => m_isDedicated;
}

/// <summary>Calls to 0 or to this peer run here, calls for others are kept in m_sent; Deliver brings one in.</summary>
public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public readonly Dictionary<int, Delegate> m_functions = new();
    public readonly List<(long target, string name, object[] args)> m_sent = new();
    public long m_id = 1L, m_serverPeerID = 1L;

    public long GetServerPeerID() => m_serverPeerID;
    public void Register(string name, Action<long> handler) => Add(name, handler);
    public void Register<A, B, C>(string name, Action<long, A, B, C> handler) => Add(name, handler);
    public void Register<A, B, C, D>(string name, Action<long, A, B, C, D> handler) => Add(name, handler);

    // A taken name throws.
    private void Add(string name, Delegate handler) => m_functions.Add(name.GetStableHashCode(), handler);

    public void InvokeRoutedRPC(long target, string name, params object[] args)
    {
        if (target != m_id) m_sent.Add((target, name, args));
        if (target == 0L || target == m_id) Deliver(m_id, name, args);
    }

    public void Deliver(long sender, string name, params object[] args)
    {
        if (m_functions.TryGetValue(name.GetStableHashCode(), out var handler))
            handler.DynamicInvoke(args.Prepend(sender).ToArray());
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();
    public Dictionary<int, GameObject> m_namedPrefabs = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_namedPrefabs = m_prefabs.ToDictionary(prefab => prefab.name.GetStableHashCode());
    }

    public GameObject FindInstance(ZDOID id) =>
        Object.FindObjectsOfType<Character>().FirstOrDefault(creature => creature.GetZDOID() == id)?.gameObject;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            var hash = 5381;
            foreach (var c in text) hash = hash * 33 + c;
            return hash;
        }
    }
}
