/*
 * Loads a mesh asset through the host, parses it and builds one Unity Mesh with one submesh per
 * part in the file, keeping the result by name until Clear. The layout read is a 4-byte ASCII tag,
 * an int32 part count, and per part a length-prefixed block that is skipped, an int32 vertex
 * count, eight floats per vertex (position, normal, uv), an int32 index count and that many int32
 * indices local to the part.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Belvodex.DeezNuts
{
    /// <summary>Reads my BFM mesh files.</summary>
    public static class Models
    {
        /// <summary>One mesh per model, read once.</summary>
        private static readonly Dictionary<string, Mesh> cache = new();

        /// <summary>Build a Unity mesh from one of my .bfm files.</summary>
        public static Mesh Load(string name)
        {
            // A hit returns the very same Mesh, so callers share it; Sacks.MeshFor instantiates a
            // copy before editing triangles.
            if (cache.TryGetValue(name, out var cached)) return cached;

            var bytes = NutsPlugin.Host.ReadAsset("meshes/" + name + ".bfm");
            using (Stream stream = new MemoryStream(bytes))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Any other tag throws before anything is cached, so a bad file is read again on
                // the next Load.
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "BFM5")
                    throw new InvalidDataException(name + " is not a mesh file");

                int count = reader.ReadInt32();
                var vertices = new List<Vector3>();
                var normals = new List<Vector3>();
                var uvs = new List<Vector2>();
                var parts = new List<int[]>();

                for (int i = 0; i < count; i++)
                {
                    // A length-prefixed block before each part's vertices; its bytes are read and
                    // discarded.
                    reader.ReadBytes(reader.ReadInt32());
                    // Indices in the file count from the part's own first vertex; adding the
                    // vertices of earlier parts rebases them, so with 24 vertices before it, index
                    // 0 of part 1 becomes 24.
                    var offset = vertices.Count;
                    int vc = reader.ReadInt32();
                    for (int v = 0; v < vc; v++)
                    {
                        vertices.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                        normals.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                        uvs.Add(new Vector2(reader.ReadSingle(), reader.ReadSingle()));
                    }
                    int tc = reader.ReadInt32();
                    var triangles = new int[tc];
                    for (int t = 0; t < tc; t++) triangles[t] = offset + reader.ReadInt32();
                    parts.Add(triangles);
                }

                var mesh = new Mesh { name = "deeznuts_" + name };
                mesh.SetVertices(vertices);
                mesh.SetNormals(normals);
                mesh.SetUVs(0, uvs);
                // One color per vertex, so the color count matches the vertex count.
                mesh.SetColors(Enumerable.Repeat(Color.white, vertices.Count).ToList());
                // Submesh p takes part p's triangles, in file order.
                mesh.subMeshCount = count;
                for (int p = 0; p < count; p++) mesh.SetTriangles(parts[p], p);
                mesh.RecalculateBounds();
                mesh.RecalculateTangents();
                // Stored only after a full parse, so a truncated file that throws leaves the cache
                // unchanged.
                cache[name] = mesh;
                return mesh;
            }
        }

        /// <summary>Drop the cache at unload.</summary>
        public static void Clear() => cache.Clear();
    }
}
