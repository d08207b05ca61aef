using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Belvodex.DeezNuts
{
    /// <summary>The four values: the server's once it sent them, else those of deeznuts.cfg.</summary>
    public static class Settings
    {
        private static Dictionary<string, float> file = new();
        private static Dictionary<string, float> server;

        /// <summary>The sack's scale.</summary>
        public static float Size => Value("size");
        /// <summary>A sack hit does this many times its damage.</summary>
        public static float Damage => Value("damage");
        /// <summary>The sack's growth for each star beyond the first.</summary>
        public static float Growth => Value("growth");
        /// <summary>The share of the hair that grows.</summary>
        public static float Hairiness => Value("hairiness");

        private static float Value(string name) => (server ?? file).GetValueOrDefault(name);

        /// <summary>Read deeznuts.cfg from the mod folder: `name = value` lines, `#` comments.</summary>
        public static void Load()
        {
            file = new Dictionary<string, float>();
            var text = Encoding.UTF8.GetString(NutsPlugin.Host.ReadAsset("deeznuts.cfg"));
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                var parts = line.Split('=');
                if (parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    file[parts[0].Trim().ToLowerInvariant()] = value;
                else
                    NutsPlugin.Log.LogWarning("deez nuts: skipped \"" + line + "\" in deeznuts.cfg, it is not name = number");
            }
        }

        /// <summary>Take the server's values; they apply until Forget.</summary>
        public static void FromServer(float size, float damage, float growth, float hairiness)
        {
            server = new Dictionary<string, float>
            {
                ["size"] = size, ["damage"] = damage, ["growth"] = growth, ["hairiness"] = hairiness,
            };
            NutsPlugin.Log.LogInfo("deez nuts: the server's settings " + string.Join(", ", server));
        }

        /// <summary>Drop the server's values, so the file's apply again.</summary>
        public static void Forget() => server = null;
    }
}
