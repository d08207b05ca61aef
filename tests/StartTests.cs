/*
 * Checks that the loader object starts the mod, that destroying it undoes everything the start
 * did, and that adding the plugin again restores it.
 */
using Belvodex.DeezNuts.Example;
using UnityEngine;
using Xunit;

namespace Belvodex.DeezNuts.Tests;

public class StartTests : WorldTest
{
    [Fact]
    public void TheLoaderStartsTheMod()
    {
        Assert.Contains("deez nuts ready, version 1.0.0", log.ToString());
        Assert.Equal(3f, Settings.Damage);
        Assert.Contains("deeznuts_crit".GetStableHashCode(), ZRoutedRpc.instance.m_functions.Keys);
        Assert.Single(Object.FindObjectsOfType<Session>());
    }

    [Fact]
    public void DestroyingThePluginUnloadsAndItLoadsAgain()
    {
        var troll = World.Spawn(1);
        var mesh = Models.Load("sack");
        // The stub's Destroy calls OnDestroy on the loader's behaviours, NutsPlugin among them,
        // and that is what unloads the mod here.
        Object.Destroy(World.Loader);

        Assert.Empty(ZRoutedRpc.instance.m_functions);
        Assert.Empty(Object.FindObjectsOfType<Session>());
        Assert.Empty(Troll.m_weakSpots);
        // A fresh Mesh after the unload shows the cache was emptied.
        Assert.NotSame(mesh, Models.Load("sack"));
        // Unpatched: a hit on the sack a troll still carries does no bonus.
        World.Hit(troll, 40f, Sacks.Spot(troll).transform.position);
        // 800 less the plain 40, with no times-three bonus.
        Assert.Equal(760f, troll.GetHealth());

        World.Loader = new GameObject("BepInEx_Manager");
        World.Loader.AddComponent<NutsPlugin>();
        Assert.NotNull(Sacks.Spot(Troll));
        // The three handlers are back: deeznuts_crit, deeznuts_ask and deeznuts_settings.
        Assert.Equal(3, ZRoutedRpc.instance.m_functions.Count);
    }
}
