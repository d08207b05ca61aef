/*
 * Checks three things: the sack every troll prefab carries, how new settings rescale a spawned
 * troll's sack and thin its hair, and that a mesh file loads once and is then cached.
 */
using System.IO;
using System.Linq;
using Belvodex.DeezNuts.Example;
using UnityEngine;
using Xunit;

namespace Belvodex.DeezNuts.Tests;

public class SackTests : WorldTest
{
    [Fact]
    public void EveryTrollAndNoOtherCreatureCarriesASack()
    {
        var sack = Sacks.Spot(Troll).gameObject;
        Assert.Same(World.Troll.transform, sack.transform.parent);
        Assert.Same(sack.GetComponent<SphereCollider>(), Sacks.Spot(Troll).m_collider);
        Assert.Same(World.Troll.GetComponent<MeshRenderer>().sharedMaterial, sack.GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Empty(World.Boar.GetComponent<Character>().m_weakSpots);

        // The level-3 troll exists before the new values arrive, so the asserts show an existing
        // sack taking them up after one frame.
        var own = Sacks.Spot(World.Spawn(3)).gameObject;
        Settings.FromServer(2f, 3f, 0.5f, 0.5f);
        Frames.Run(1);
        // 2 × (1 + 0.5 × (3 − 1)), and half the hair.
        Assert.Equal(4f, own.transform.localScale.x);
        Assert.Equal(Models.Load("sack").GetTriangles(1).Length / 2, own.GetComponent<MeshFilter>().sharedMesh.GetTriangles(1).Length);
    }

    [Fact]
    public void AMeshFileIsReadIntoOneMeshOnce()
    {
        var mesh = Models.Load("sack");
        Assert.Equal(2, mesh.subMeshCount);
        Assert.Equal(16, mesh.vertexCount);
        // The hair's indices come after the skin's four vertices.
        Assert.Equal(4, mesh.GetTriangles(1).Min());
        // A second Load returns the same Mesh, so meshes are cached by name.
        Assert.Same(mesh, Models.Load("sack"));

        // The broken file goes beside sack.bfm so Load finds it by name; finally deletes it even
        // when the assertion fails, keeping it out of later tests.
        var bad = Path.Combine(Path.GetDirectoryName(NutsPlugin.Host.AssetPath("meshes/sack.bfm")), "bad.bfm");
        File.WriteAllText(bad, "BFM4");
        try { Assert.Equal("bad is not a mesh file", Assert.Throws<InvalidDataException>(() => Models.Load("bad")).Message); }
        finally { File.Delete(bad); }
    }
}
