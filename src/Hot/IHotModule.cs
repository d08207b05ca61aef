using System.Collections.Generic;

namespace Belvodex.Hot
{
    /// <summary>A mod the host loads onto the live game and takes off again.</summary>
    public interface IHotModule
    {
        /// <summary>Patch, register and set up everything, with the host's services.</summary>
        void Load(HotHost host);

        /// <summary>Take it all off again; returns the settings to carry across a reload.</summary>
        Dictionary<string, string> Unload();
    }
}
