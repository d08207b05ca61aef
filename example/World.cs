using UnityEngine;

namespace Belvodex.DeezNuts.Example;

/// <summary>The loader's and the game's part: the plugin, a server, a scene with a troll and a boar, a game.</summary>
public static class World
{
    /// <summary>The GameObject the loader put the plugin on.</summary>
    public static GameObject Loader;

    /// <summary>The scene's prefabs.</summary>
    public static GameObject Troll, Boar;

    public static void Start()
    {
        Loader = new GameObject("BepInEx_Manager");
        Loader.AddComponent<NutsPlugin>();

        ZNet.instance = new ZNet { m_isServer = true };
        ZRoutedRpc.instance = new ZRoutedRpc();

        Troll = Creature("Troll", 800f);
        Troll.AddComponent<Collider>();
        var crit = new GameObject("vfx_troll_crit");
        crit.AddComponent<ParticleSystem>();
        var sound = new GameObject("sfx_troll_crit") { transform = { parent = crit.transform } };
        sound.AddComponent<AudioSource>();
        sound.AddComponent<ZSFX>().m_audioClips = new[] { new AudioClip { length = 1f } };
        Troll.GetComponent<Character>().m_critHitEffects.m_effectPrefabs = new[] { crit };
        Troll.AddComponent<BaseAI>().m_idleSound.m_effectPrefabs = new[] { new GameObject("sfx_troll_idle") };
        Boar = Creature("Boar", 50f);

        // A scene wakes with its prefabs in place, as this copy does.
        var file = new GameObject("_NetScene").AddComponent<ZNetScene>();
        file.m_prefabs.AddRange(new[] { Troll, Boar });
        Object.Instantiate(file.gameObject);

        new GameObject("_Game").AddComponent<Game>();
        Frames.Run(1);
    }

    private static GameObject Creature(string name, float health)
    {
        var body = new GameObject(name);
        body.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
        var creature = body.AddComponent<Character>();
        creature.m_name = name;
        creature.m_health = creature.m_maxHealth = health;
        return body;
    }

    /// <summary>A troll of that level, spawned from the scene's prefab.</summary>
    public static Character Spawn(int level)
    {
        var troll = Object.Instantiate(Troll).GetComponent<Character>();
        troll.m_level = level;
        return troll;
    }

    /// <summary>A hit as a weapon deals it: the collider it took is the creature's body.</summary>
    public static void Hit(Character creature, float damage, Vector3 point) => creature.Damage(new HitData
    {
        m_point = point,
        m_dir = new Vector3(0f, 0f, 1f),
        m_hitCollider = creature.GetComponent<Collider>(),
        m_damage = { m_blunt = damage },
    });

    /// <summary>Destroys the plugin, as the loader does on quit, then the rest.</summary>
    public static void Stop()
    {
        Object.Destroy(Loader);
        foreach (var transform in Object.FindObjectsOfType<Transform>()) Object.Destroy(transform.gameObject);
        ZNet.instance = null;
        ZRoutedRpc.instance = null;
        ZNetScene.instance = null;
        Game.instance = null;
        Player.m_localPlayer = null;
    }
}
