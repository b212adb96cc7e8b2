/*
 * Checks the meshes Stroke.Build puts under a root and their removal by Stroke.Destroy. Each test
 * builds a stroke with width 0.1 and the Ink colour, then reads back vertices, triangles, UVs,
 * vertex colours and materials from the ribbons under the root.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace WritingSystem.Tests
{
    public class StrokeTests
    {
        private static readonly Color Ink = new Color(0f, 0.5f, 1f, 1f);

        private static Stroke Build(Transform root, bool neon, bool withNormals, params Vector3[] points)
        {
            Stroke stroke = new Stroke { Color = Ink, Width = 0.1f, Neon = neon };
            stroke.Points.AddRange(points);
            if (withNormals)
                stroke.Normals.AddRange(points.Select(_ => new Vector3(0f, 0f, -1f)));
            stroke.Build(root);
            return stroke;
        }

        /// <summary>
        /// The distance between the first two vertices is the ribbon's width at its first point.
        /// </summary>
        private static float Across(Mesh mesh) => Vector3.Distance(mesh.vertices[0], mesh.vertices[1]);

        [Fact]
        public void MarkerStrokeIsOneRibbonAlongItsPoints()
        {
            Transform root = new GameObject("Root").transform;
            Build(root, false, true, new Vector3(0f, 0f, 0f), new Vector3(0.2f, 0f, 0f), new Vector3(0.4f, 0f, 0f));

            MeshFilter ribbon = Scene.Ribbons(root).Single();
            Mesh mesh = ribbon.sharedMesh;
            Assert.Same(root, ribbon.transform.parent);
            // Two vertices per point give 6. Two triangles for each of the two segments give 12
            // indices.
            Assert.Equal(6, mesh.vertices.Length);
            Assert.Equal(12, mesh.triangles.Length);
            Assert.Equal(0.1f, Across(mesh), 4);
            // Two widths walked are half the texture's length of four widths.
            Assert.Equal(new[] { 0.0, 0.0, 0.5, 0.5, 1.0, 1.0 }, mesh.uv.Select(uv => System.Math.Round(uv.x, 4)));
            // The two edges of the ribbon take v 0 and 1 at every point.
            Assert.Equal(new[] { 0f, 1f, 0f, 1f, 0f, 1f }, mesh.uv.Select(uv => uv.y));
            Assert.All(mesh.colors, c => Assert.Equal(Ink, c));
            Assert.Same(InkMaterials.Get(Ink), ribbon.GetComponent<MeshRenderer>().sharedMaterial);
        }

        [Fact]
        public void NeonStrokeIsAGlowRibbonTwiceTheWidthUnderTheCore()
        {
            Transform root = new GameObject("Root").transform;
            Build(root, true, true, new Vector3(0f, 0f, 0f), new Vector3(0.2f, 0f, 0f));

            Mesh[] meshes = Scene.Ribbons(root).Select(r => r.sharedMesh).ToArray();
            Material[] materials = Scene.Ribbons(root).Select(r => r.GetComponent<MeshRenderer>().sharedMaterial).ToArray();
            // The glow ribbon comes first, under the core, and each uses its own style's material.
            Assert.Equal(new[] { InkMaterials.Get(Ink, InkMaterials.Style.NeonGlow), InkMaterials.Get(Ink, InkMaterials.Style.NeonCore) }, materials);
            // The glow is 0.2 wide, twice the stroke's 0.1, while the core keeps the stroke width.
            Assert.Equal(0.2f, Across(meshes[0]), 4);
            Assert.Equal(0.1f, Across(meshes[1]), 4);
        }

        [Fact]
        public void OnePointIsASquareDotAndMissingNormalsUseTheRootsUpAxis()
        {
            Transform root = new GameObject("Root").transform;
            Build(root, false, true, new Vector3(0f, 0f, 0.3f));
            Mesh dot = Scene.Ribbons(root).Single().sharedMesh;
            Assert.Equal(4, dot.vertices.Length);
            Assert.All(dot.vertices, v => Assert.Equal(0.3f, v.z));
            Assert.Equal(0.1f, Across(dot), 4);
            // Both sides of the dot are 0.1. With the normal along -z, all four corners stay at z
            // 0.3.
            Assert.Equal(0.1f, Vector3.Distance(dot.vertices[0], dot.vertices[2]), 4);

            Transform old = new GameObject("Old").transform;
            Build(old, false, false, new Vector3(0f, 0f, 0f), new Vector3(0.2f, 0f, 0f));
            // With no normals the root's up axis, world +y for this new root, is used. Points
            // along x then give a flat ribbon with every vertex at y 0.
            Assert.All(Scene.Ribbons(old).Single().sharedMesh.vertices, v => Assert.Equal(0f, v.y));
        }

        [Fact]
        public void DestroyRemovesWhatBuildMade()
        {
            Transform root = new GameObject("Root").transform;
            Stroke stroke = Build(root, true, true, new Vector3(0f, 0f, 0f), new Vector3(0.2f, 0f, 0f));
            MeshFilter[] ribbons = Scene.Ribbons(root).ToArray();

            stroke.Destroy();
            // Destroyed ribbons and their meshes both compare equal to null, so Destroy removed
            // the meshes too.
            Assert.All(ribbons, r => Assert.True(r == null && r.sharedMesh == null));
            Assert.Null(root.GetComponentInChildren<MeshFilter>());
        }
    }
}
