/*
 * Checks how settings pass from the server to a client, and how the config file is parsed.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Belvodex.DeezNuts.Tests;

public class SyncTests : WorldTest
{
    [Fact]
    public void TheServerAnswersAndAClientTakesValuesOnlyFromIt()
    {
        var rpc = ZRoutedRpc.instance;
        rpc.Deliver(2L, "deeznuts_ask");
        // This peer is the server with id 1, so an ask from peer 2 is answered to peer 2 with the
        // shipped values.
        Assert.Contains(rpc.m_sent, call => call.target == 2L && call.args.SequenceEqual(new object[] { 1f, 3f, 0.5f, 1f }));

        ZNet.instance.m_isServer = false;
        // Now a client with id 2, so the server is peer 1 and calls to it land in m_sent.
        rpc.m_id = 2L;
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Frames.Run(3);
        // Once a local player exists, three frames bring exactly one ask to the server.
        Assert.Single(rpc.m_sent, call => call.target == 1L && call.name == "deeznuts_ask");
        rpc.Deliver(3L, "deeznuts_settings", 2f, 5f, 1f, 0f);
        // Values from peer 3 are ignored because it is not the server peer, while the same values
        // from peer 1 set Damage to 5.
        Assert.Equal(3f, Settings.Damage);
        rpc.Deliver(1L, "deeznuts_settings", 2f, 5f, 1f, 0f);
        Assert.Equal(5f, Settings.Damage);
        Net.Stop();
        // Net.Stop brings back the config's 3.
        Assert.Equal(3f, Settings.Damage);
    }

    [Fact]
    public void ALineThatIsNotNameEqualsNumberIsSkipped()
    {
        var path = NutsPlugin.Host.AssetPath("deeznuts.cfg");
        var shipped = File.ReadAllText(path);
        File.WriteAllText(path, "damage = 5\nsize = big\n");
        try { Settings.Load(); }
        finally { File.WriteAllText(path, shipped); }
        Assert.Equal(5f, Settings.Damage);
        Assert.Contains("skipped \"size = big\"", log.ToString());
    }
}
