/*
 * Checks the HotHost that NutsPlugin exposes: asset lookup in the plugin's folder, nested or flat;
 * prefab registration on scenes; RPC removal; and the dedicated-server flag.
 */
using System.IO;
using Belvodex.Hot;
using UnityEngine;
using Xunit;

namespace Belvodex.DeezNuts.Tests;

public class HostTests : WorldTest
{
    private static HotHost Host => NutsPlugin.Host;

    [Fact]
    public void FindsAssetsNestedThenFlat()
    {
        var folder = Path.GetDirectoryName(typeof(NutsPlugin).Assembly.Location);
        Assert.Equal(Path.Combine(folder, "meshes", "sack.bfm"), Host.AssetPath("meshes/sack.bfm"));
        Assert.Equal(Path.Combine(folder, "deeznuts.cfg"), Host.AssetPath("config/deeznuts.cfg"));
        // A path found neither nested nor flat throws FileNotFoundException rather than giving
        // null.
        Assert.Throws<FileNotFoundException>(() => Host.AssetPath("meshes/none.bfm"));
        Assert.Equal(File.ReadAllBytes(Host.AssetPath("deeznuts.cfg")), Host.ReadAsset("deeznuts.cfg"));
        Assert.Equal(new[] { "meshes/sack.bfm" }, Host.Assets("meshes"));
    }

    [Fact]
    public void AddsPrefabsOnceAndNamesThemOnlyOnTheLiveScene()
    {
        var live = ZNetScene.instance;
        var other = new GameObject().AddComponent<ZNetScene>();
        // AddComponent runs the new scene's Awake, which makes it ZNetScene.instance, so the live
        // scene is put back before any prefabs go in.
        ZNetScene.instance = live;
        var boar = new GameObject("Boar");
        Host.AddPrefabs(live, new[] { boar });
        Host.AddPrefabs(other, new[] { boar });
        Assert.Same(boar, Assert.Single(live.m_prefabs, prefab => prefab.name == "Boar"));
        Assert.Same(boar, live.m_namedPrefabs["Boar".GetStableHashCode()]);
        Assert.Contains(boar, other.m_prefabs);
        // Adding to both scenes leaves the prefab once in live's list, and only the scene that is
        // instance gets it in m_namedPrefabs.
        Assert.Empty(other.m_namedPrefabs);
    }

    [Fact]
    public void DropsRpcsAndKnowsADedicatedServer()
    {
        Host.UnregisterRpc(new[] { "deeznuts_crit" });
        // Of the three handlers the mod registers, dropping deeznuts_crit leaves two.
        Assert.Equal(2, ZRoutedRpc.instance.m_functions.Count);
        ZRoutedRpc.instance = null;
        // With no ZRoutedRpc instance the call must simply return; the test fails only if it
        // throws.
        Host.UnregisterRpc(new[] { "deeznuts_ask" });
        Assert.False(Host.IsDedicatedServer);
        ZNet.instance.m_isDedicated = true;
        Assert.True(Host.IsDedicatedServer);
    }
}
