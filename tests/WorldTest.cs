using System;
using System.IO;
using Belvodex.DeezNuts.Example;
using Xunit;

// The mod and the stand-in hold static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belvodex.DeezNuts.Tests;

/// <summary>Each test runs in a new world of the example, and reads the log.</summary>
public abstract class WorldTest : IDisposable
{
    protected readonly StringWriter log = new();

    protected WorldTest()
    {
        Console.SetOut(log);
        World.Start();
    }

    public void Dispose() => World.Stop();

    protected static Character Troll => World.Troll.GetComponent<Character>();
}
