/*
 * Hot-reload entry: Load hands the host to NutsPlugin, reads settings, applies every Harmony
 * patch, adds sacks to a live scene and starts the RPCs if a game is already running; Unload takes
 * these back off and hands over nothing.
 */
using System.Collections.Generic;
using Belvodex.Hot;

namespace Belvodex.DeezNuts
{
    /// <summary>Loads the mod onto the live scene and takes it off again for a reload.</summary>
    public class NutsModule : IHotModule
    {
        public void Load(HotHost host)
        {
            NutsPlugin.Log = host.Log;
            NutsPlugin.Host = host;
            Settings.Load();
            host.Harmony.PatchAll(typeof(NutsModule).Assembly);
            Sacks.AddTo(ZNetScene.instance);
            // Loaded mid-game, the Game.Start patch has already missed its call, so RPCs start
            // here.
            if (Game.instance != null && ZRoutedRpc.instance != null) Net.Start();
            host.Log.LogInfo("deez nuts ready, version " + host.Version);
        }

        public Dictionary<string, string> Unload()
        {
            Net.Stop();
            // Sack objects go before the meshes they render are destroyed.
            Sacks.RemoveFrom(ZNetScene.instance);
            Models.Clear();
            Sacks.ClearMeshes();
            // Nothing is carried across the reload.
            return new Dictionary<string, string>();
        }
    }
}
