/*
 * Spawns a level-1 troll for each test, hits it through the damage path, and checks four things:
 * the extra damage near the sack, no effect on a dead troll, a crit sent to every peer with its
 * effects over the next frames, and nothing for an unknown creature.
 */
using System.Linq;
using Belvodex.DeezNuts.Example;
using UnityEngine;
using Xunit;

namespace Belvodex.DeezNuts.Tests;

public class HitTests : WorldTest
{
    private readonly Character troll;

    public HitTests() => troll = World.Spawn(1);

    /// <summary>
    /// The point lies 0.3 from the sack's centre along z, which the first test shows still counts
    /// as a sack hit.
    /// </summary>
    private void HitNearSack() => World.Hit(troll, 40f, Sacks.Spot(troll).transform.position + new Vector3(0f, 0f, 0.3f));

    [Fact]
    public void AHitWithinReachOfTheSackDoesDamageTimesItsDamage()
    {
        HitNearSack();
        Assert.Contains("took Troll, it counts for DeezNuts", log.ToString());
        // The asserts imply 800 health to start: 40 on the sack costs 40 × 3 = 120, leaving 680,
        // while the same 40 elsewhere costs plain 40, leaving 640.
        Assert.Equal(680f, troll.GetHealth());
        World.Hit(troll, 40f, new Vector3(0f, 3f, 0.5f));
        Assert.Contains("took Troll, it counts for Troll", log.ToString());
        Assert.Equal(640f, troll.GetHealth());
    }

    [Fact]
    public void ADeadCreatureGetsNoBonusAndNoCrit()
    {
        troll.m_health = 0f;
        HitNearSack();
        // IsDead is true at zero health, so RPC_Damage skips ApplyDamage and health stays at 0.
        Assert.Equal(0f, troll.GetHealth());
        Assert.DoesNotContain(ZRoutedRpc.instance.m_sent, call => call.name == "deeznuts_crit");
    }

    [Fact]
    public void ASackHitCritsOnEveryPeer()
    {
        var sack = Sacks.Spot(troll).transform;
        HitNearSack();
        Assert.Contains(ZRoutedRpc.instance.m_sent, call => call.target == 0L && call.name == "deeznuts_crit");
        var crit = Assert.Single(Crits());
        Assert.Equal(4f, crit.transform.localScale.x);
        Assert.Equal(ParticleSystemScalingMode.Hierarchy, crit.main.scalingMode);
        Assert.Equal(2, Echoes());
        Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name == "sfx_troll_idle"));
        Frames.Run(5);
        Assert.Single(Crits());
        Assert.True(sack.localPosition.z > Sacks.Spot(Troll).transform.localPosition.z);
        Frames.Run(5);
        Assert.Equal(2, Crits().Length);
        Assert.Equal(4, Echoes());
    }

    [Fact]
    public void ACritForACreatureNotOnThisPeerPlaysNothing()
    {
        // ZDOIDs come from ++lastId starting at 1, so -1 matches no creature and FindInstance
        // gives null.
        ZRoutedRpc.instance.Deliver(2L, "deeznuts_crit", Vector3.zero, Vector3.zero, new ZDOID(-1L));
        Frames.Run(10);
        Assert.Empty(Crits());
    }

    private static ParticleSystem[] Crits() => Object.FindObjectsOfType<ParticleSystem>()
        .Where(p => p.gameObject != Troll.m_critHitEffects.m_effectPrefabs[0]).ToArray();

    /// <summary>
    /// The stub never resets isPlaying, so this count only grows: 2 after the hit and 4 after ten
    /// frames.
    /// </summary>
    private static int Echoes() => Object.FindObjectsOfType<AudioSource>().Count(s => s.name == "DeezNutsLoud" && s.isPlaying);
}
