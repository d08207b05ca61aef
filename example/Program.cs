// dotnet run --project example -- LEVEL DAMAGE@X,Y,Z ...: a troll of LEVEL, a second after each hit.
using System;
using System.Globalization;
using System.Linq;
using Belvodex.DeezNuts;
using Belvodex.DeezNuts.Example;
using UnityEngine;

World.Start();
var troll = World.Spawn(int.Parse(args[0]));
var sack = Sacks.Spot(troll).transform;
foreach (var hit in args.Skip(1))
{
    // Splitting on both '@' and ',' turns "40@0,3,0.5" into 40, 0, 3 and 0.5, the damage first and
    // then the point; the invariant culture keeps '.' as the decimal sign on any machine.
    var numbers = hit.Split('@', ',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
    var point = new Vector3(numbers[1], numbers[2], numbers[3]);
    Console.WriteLine("-- a hit of " + numbers[0] + " at " + point);
    World.Hit(troll, numbers[0], point);
    for (var sixth = 1; sixth <= 6; sixth++)
    {
        // Each frame advances Time by a sixtieth of a second, so ten frames make a sixth and the
        // six passes span the second between hits.
        Frames.Run(10);
        Console.WriteLine($"   {sixth}/6 s: health {troll.GetHealth():0}, sack at {sack.position}, scale {sack.localScale}");
    }
}
UnityEngine.Object.Destroy(World.Loader);
Console.WriteLine("-- plugin destroyed, the troll prefab's sack is "
    + (Sacks.Spot(World.Troll.GetComponent<Character>()) == null ? "gone" : "still there"));
World.Stop();
