using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Belvodex.Hot
{
    /// <summary>
    /// The mod's host: its log, its Harmony instance, its asset folder and the settings kept across reloads.
    /// </summary>
    public sealed class HotHost
    {
        /// <summary>
        /// Asset paths are cut relative to this folder, so it must not end in a separator.
        /// </summary>
        private readonly string folder;

        /// <summary>Settings to carry across a reload.</summary>
        public Dictionary<string, string> Handover { get; } = new();

        /// <summary>Whether the peers agree on the version.</summary>
        public bool InSync { get; internal set; } = true;

        internal HotHost(ManualLogSource log, Harmony harmony, string folder, string version)
        {
            Log = log;
            Harmony = harmony;
            this.folder = folder;
            Version = version;
        }

        public string Name => "deeznuts";
        public ManualLogSource Log { get; }
        public Harmony Harmony { get; }

        /// <summary>Mine is always the current copy, I load once at start.</summary>
        public bool Reloading => false;

        /// <summary>My version.</summary>
        public string Version { get; }

        /// <summary>True on the dedicated server.</summary>
        public bool IsDedicatedServer => ZNet.instance != null && ZNet.instance.IsDedicated();

        /// <summary>The full path of an asset, wherever the folder was unzipped.</summary>
        public string AssetPath(string relative)
        {
            // The nested layout is tried first and then the flat one; only when both are missing
            // does this throw.
            var found = ModFiles.Find(folder, relative);
            if (found != null) return found;
            throw new FileNotFoundException("Deez Nuts " + Version + " has no " + relative
                + " next to its dll, install the whole mod folder");
        }

        public byte[] ReadAsset(string relative) => File.ReadAllBytes(AssetPath(relative));

        /// <summary>Every file under a folder; each host decides what it understands.</summary>
        public IEnumerable<string> Assets(string under)
        {
            // Callers pass '/' separators on every platform.
            var dir = Path.Combine(folder, under.Replace('/', Path.DirectorySeparatorChar));
            return Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                    .Select(path => path.Substring(folder.Length + 1)
                        .Replace(Path.DirectorySeparatorChar, '/'))
                    .OrderBy(path => path)
                : Enumerable.Empty<string>();
        }

        /// <summary>Put prefabs into the game's name registry, once per name so a reload counts once.</summary>
        public void AddPrefabs(ZNetScene scene, IEnumerable<GameObject> prefabs)
        {
            // Only the scene that is currently live gets a name-hash lookup entry; any other scene
            // only gets the list entry.
            var live = ZNetScene.instance == scene;
            foreach (var prefab in prefabs)
            {
                // Removing by name before adding means a reload replaces the prefab instead of
                // adding a second copy. Null entries are left in place.
                scene.m_prefabs.RemoveAll(p => p != null && p.name == prefab.name);
                scene.m_prefabs.Add(prefab);
                if (live) scene.m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            }
        }

        /// <summary>Drop my RPC handlers, or the names stay taken and the next load fails.</summary>
        public void UnregisterRpc(IEnumerable<string> names)
        {
            // With no RPC system yet, as before a game starts, there is nothing to remove.
            if (ZRoutedRpc.instance == null) return;
            foreach (var name in names) ZRoutedRpc.instance.m_functions.Remove(name.GetStableHashCode());
        }
    }

    /// <summary>Where a mod's files are: under their relative path in its folder, or directly in it.</summary>
    internal static class ModFiles
    {
        internal static string Find(string folder, string relative)
        {
            var nested = Path.Combine(folder, relative.Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(nested)) return nested;

            // This covers a zip unpacked without its subfolders: "meshes/a.bfm" is then looked for
            // as the folder's own "a.bfm". Null tells the caller it is in neither place.
            var flat = Path.Combine(folder, Path.GetFileName(nested));
            return File.Exists(flat) ? flat : null;
        }
    }
}
