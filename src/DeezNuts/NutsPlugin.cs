using System.IO;
using Belvodex.Hot;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace Belvodex.DeezNuts
{
    /// <summary>What the mod loader starts: builds the host and loads the module onto it.</summary>
    [BepInPlugin(Id, "Deez Nuts", Version)]
    public class NutsPlugin : BaseUnityPlugin
    {
        public const string Id = "belvodex.deeznuts";
        public const string Version = "1.0.0";

        /// <summary>The mod's log, set by NutsModule.Load.</summary>
        public static ManualLogSource Log;

        /// <summary>The host the module runs on, set by NutsModule.Load.</summary>
        public static HotHost Host;

        private readonly NutsModule module = new();
        private Harmony harmony;

        private void Awake()
        {
            harmony = new Harmony(Id);
            // GetDirectoryName leaves no trailing separator, which HotHost needs to cut asset paths.
            var folder = Path.GetDirectoryName(typeof(NutsPlugin).Assembly.Location);
            module.Load(new HotHost(Logger, harmony, folder, Version));
        }

        private void OnDestroy()
        {
            module.Unload();
            harmony.UnpatchAll(Id);
        }
    }
}
