/*
 * Start registers three routed RPCs and a Session object whose Update calls Tick every frame. A
 * client sends one ask to the server, and the server answers that peer alone with its four
 * settings, which the client accepts only from the server peer. Crit broadcasts a sack hit; each
 * receiving peer finds the troll by ZDOID, plays its crit effects twice at four times their size
 * with extra copies of each sound, plays the troll's idle sound and kicks its Swing. Stop
 * unregisters, destroys the Session and resets the ask, so the next Start asks again.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Belvodex.DeezNuts
{
    /// <summary>
    /// My RPCs: the server's settings for the clients, and the crit of a sack hit on every peer.
    /// </summary>
    public static class Net
    {
        private const string Ask = "deeznuts_ask";
        private const string Values = "deeznuts_settings";
        private const string CritCall = "deeznuts_crit";

        private static GameObject session;
        private static bool asked;

        /// <summary>
        /// Both the scale applied to each effect transform and the length of the kick; 4 makes
        /// effects four times their size.
        /// </summary>
        private const float Huge = 4f;
        /// <summary>
        /// Seconds between the first and second burst.
        /// </summary>
        private const float SecondBurst = 0.15f;
        /// <summary>
        /// The loop from 1 to Loud adds two copies per sound, so with the original each one plays
        /// three times.
        /// </summary>
        private const int Loud = 3;

        /// <summary>Every name I register with ZRoutedRpc, cleaned off again on reload.</summary>
        private static readonly string[] RpcNames =
        {
            Ask, Values, CritCall, "deeznuts_hitbox",
        };

        /// <summary>True when I am the authority, so the value is mine to choose.</summary>
        public static bool IsServer => ZNet.instance != null && ZNet.instance.IsServer();

        public static void Start()
        {
            // Both NutsModule.Load and the Game.Start patch call Start; stopping first drops
            // earlier handlers and the earlier Session so only one of each exists.
            Stop();

            var rpc = ZRoutedRpc.instance;
            // The cast picks the overload whose handler gets only the sender id.
            rpc.Register(Ask, (Action<long>)OnAsk);
            rpc.Register<float, float, float, float>(Values, OnValues);
            rpc.Register<Vector3, Vector3, ZDOID>(CritCall, OnCrit);

            session = new GameObject("DeezNuts");
            session.AddComponent<Session>();
        }

        /// <summary>Cut the wires between reloads, the old ones call into the old code.</summary>
        public static void Stop()
        {
            NutsPlugin.Host.UnregisterRpc(RpcNames);
            if (session != null) { UnityEngine.Object.Destroy(session); session = null; }
            asked = false;
            Settings.Forget();
        }

        /// <summary>Ask the server once for its settings.</summary>
        public static void Tick()
        {
            if (asked || IsServer || ZRoutedRpc.instance == null || Player.m_localPlayer == null) return;
            // Set before sending, so each Start sends at most one ask.
            asked = true;
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), Ask);
        }

        private static void OnAsk(long sender)
        {
            // Only the server replies, and only to the asking peer.
            if (IsServer) ZRoutedRpc.instance.InvokeRoutedRPC(sender, Values,
                Settings.Size, Settings.Damage, Settings.Growth, Settings.Hairiness);
        }

        private static void OnValues(long sender, float size, float damage, float growth, float hair)
        {
            // The server keeps its own values, and a client ignores values from any peer but the
            // server.
            if (!IsServer && sender == ZRoutedRpc.instance.GetServerPeerID())
                Settings.FromServer(size, damage, growth, hair);
        }

        /// <summary>Tell every peer about a hit on the sack.</summary>
        public static void Crit(Character troll, HitData hit)
        {
            // Target 0 addresses every peer; the effects play in OnCrit, not here.
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, CritCall, hit.m_point, hit.m_dir, troll.GetZDOID());
            NutsPlugin.Log.LogInfo("deez nuts: a hit on the sack of " + troll.m_name
                + ", " + troll.GetHealth().ToString("0") + " health left");
        }

        private static void OnCrit(long sender, Vector3 point, Vector3 direction, ZDOID id)
        {
            // A peer that has no instance for this ZDOID plays nothing.
            var instance = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(id) : null;
            var troll = instance != null ? instance.GetComponent<Character>() : null;
            if (troll == null) return;

            // Falls back to the ordinary hit effects when the troll has no crit effects.
            var crit = troll.m_critHitEffects.HasEffects() ? troll.m_critHitEffects : troll.m_hitEffects;
            // The static class cannot run coroutines, so the Session hosts them; once Stop
            // destroys it, no burst plays.
            if (session != null) session.GetComponent<Session>().StartCoroutine(Bursts(crit, point));

            var ai = troll.GetComponent<BaseAI>();
            if (ai != null)
                ai.m_idleSound.Create(troll.transform.position, Quaternion.identity, null, 1f, -1, default);

            var body = instance.GetComponentInChildren<Swing>();
            // The direction normalized to length 4; a hit direction of (0, 0, 2) kicks with (0, 0,
            // 4).
            if (body != null) body.Kick(direction.normalized * Huge);
        }

        private static IEnumerator Bursts(EffectList crit, Vector3 point)
        {
            Burst(crit, point);
            yield return new WaitForSeconds(SecondBurst);
            Burst(crit, point);
        }

        /// <summary>Play the burst huge and loud, and log how many sounds each effect has.</summary>
        private static void Burst(EffectList crit, Vector3 point)
        {
            // Each created effect object is scaled and echoed below.
            var made = crit.Create(point, Quaternion.identity, null, 1f, -1, default);
            foreach (var effect in made)
            {
                effect.transform.localScale *= Huge;
                foreach (var particles in effect.GetComponentsInChildren<ParticleSystem>())
                {
                    var main = particles.main;
                    // Hierarchy scaling makes the particles follow the transform's fourfold scale.
                    main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                }
                foreach (var sound in effect.GetComponentsInChildren<ZSFX>())
                    for (int i = 1; i < Loud; i++) Echo(sound);
            }

            // Counts per effect only the sound components that have at least one clip.
            NutsPlugin.Log.LogInfo("deez nuts: crit " + string.Join(", ", made.Select(effect =>
                effect.name + " with " + effect.GetComponentsInChildren<ZSFX>()
                    .Count(s => s.m_audioClips != null && s.m_audioClips.Length > 0) + " sounds")));
        }

        /// <summary>
        /// Play one of a sound's clips on an AudioSource of its own, so several can sound at once.
        /// </summary>
        private static void Echo(ZSFX sound)
        {
            var source = sound.GetComponent<AudioSource>();
            var clips = sound.m_audioClips;
            // Nothing to copy without a source or a clip.
            if (source == null || clips == null || clips.Length == 0) return;

            // A separate, unparented object, so the copy keeps playing apart from the effect.
            var copy = new GameObject("DeezNutsLoud") { transform = { position = source.transform.position } };
            var own = copy.AddComponent<AudioSource>();
            own.clip = clips[UnityEngine.Random.Range(0, clips.Length)];
            own.outputAudioMixerGroup = source.outputAudioMixerGroup;
            // Volume is the sound's maximum, capped at 1.
            own.volume = Mathf.Min(sound.m_maxVol, 1f);
            // A random pitch within the sound's range.
            own.pitch = UnityEngine.Random.Range(sound.m_minPitch, sound.m_maxPitch);
            own.spatialBlend = source.spatialBlend;
            own.rolloffMode = source.rolloffMode;
            own.minDistance = source.minDistance;
            own.maxDistance = source.maxDistance;
            own.dopplerLevel = source.dopplerLevel;
            own.priority = source.priority;
            own.Play();
            // Lives for the clip's duration at its pitch plus 0.1 s; a 2 s clip at pitch 0.5 lasts
            // 4.1 s, and the 0.1 pitch floor keeps the division finite.
            UnityEngine.Object.Destroy(copy, own.clip.length / Mathf.Max(Mathf.Abs(own.pitch), 0.1f) + 0.1f);
        }
    }

    /// <summary>
    /// Gives Net a per-frame Update and a host for its coroutines.
    /// </summary>
    public class Session : MonoBehaviour
    {
        void Update() => Net.Tick();
    }
}
