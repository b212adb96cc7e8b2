using System;
using System.Collections.Generic;
using UnityEngine;

namespace WritingSystem
{
    /// <summary>
    /// One ink stroke. Points and normals are in the item root's local space, so one saved entry
    /// can be built again on every copy of its item type.
    /// </summary>
    public class Stroke
    {
        public Color Color;
        public float Width;
        public bool Neon;
        public readonly List<Vector3> Points = new List<Vector3>();
        /// <summary>
        /// Surface normal per point. Older saved entries carry none, and then the root's up axis
        /// stands in.
        /// </summary>
        public readonly List<Vector3> Normals = new List<Vector3>();
        /// <summary>
        /// Ribbon objects and their meshes, kept so Destroy can remove exactly what Build made.
        /// </summary>
        private readonly List<UnityEngine.Object> _built = new List<UnityEngine.Object>();

        /// <summary>Draws the stroke on root; a stroke with no points builds nothing.</summary>
        public void Build(Transform root)
        {
            if (Points.Count == 0)
                return;
            // Vector3.up is the root's up axis in its own local space.
            List<Vector3> normals = Normals.Count == Points.Count ? Normals : Points.ConvertAll(_ => Vector3.up);
            if (Neon)
            {
                // The glow is twice as wide, so it shows around the core.
                BuildRibbon(root, normals, Width * 2f, InkMaterials.Style.NeonGlow);
                BuildRibbon(root, normals, Width, InkMaterials.Style.NeonCore);
            }
            else
                BuildRibbon(root, normals, Width, InkMaterials.Style.Marker);
        }

        public void Destroy()
        {
            for (int i = 0; i < _built.Count; i++)
                UnityEngine.Object.Destroy(_built[i]);
            _built.Clear();
        }

        /// <summary>
        /// A flat ribbon child of root: two vertices per point, half a width to either side, with v
        /// across it and u along it.
        /// </summary>
        private void BuildRibbon(Transform root, List<Vector3> normals, float width, InkMaterials.Style style)
        {
            List<Vector3> points = Points;
            if (points.Count == 1)
            {
                // A single point becomes a segment one width long across its normal, which the
                // ribbon turns into a square dot.
                Vector3 normal = normals[0];
                Vector3 across = Vector3.Cross(normal, Mathf.Abs(normal.y) < 0.9f ? Vector3.up : Vector3.right).normalized * (width * 0.5f);
                points = new List<Vector3> { points[0] - across, points[0] + across };
                normals = new List<Vector3> { normal, normal };
            }
            int n = points.Count;
            Vector3[] vertices = new Vector3[n * 2];
            Vector3[] vertexNormals = new Vector3[n * 2];
            Vector2[] uv = new Vector2[n * 2];
            Color[] colors = new Color[n * 2];
            int[] triangles = new int[(n - 1) * 6];
            float walked = 0f;
            for (int i = 0; i < n; i++)
            {
                if (i > 0)
                    walked += Vector3.Distance(points[i - 1], points[i]);
                // From the point before to the point after; each end has only one neighbour.
                Vector3 along = points[Math.Min(i + 1, n - 1)] - points[Math.Max(i - 1, 0)];
                Vector3 side = Vector3.Cross(normals[i], along).normalized * (width * 0.5f);
                // The marker texture is four times as long as it is wide and wraps along U.
                float u = walked / (width * 4f);
                vertices[i * 2] = points[i] + side;
                vertices[i * 2 + 1] = points[i] - side;
                uv[i * 2] = new Vector2(u, 0f);
                uv[i * 2 + 1] = new Vector2(u, 1f);
                vertexNormals[i * 2] = vertexNormals[i * 2 + 1] = normals[i];
                // The built-in unlit shaders keep only a grey intensity and take the hue from
                // here.
                colors[i * 2] = colors[i * 2 + 1] = Color;
            }
            for (int i = 0; i < n - 1; i++)
            {
                int v = i * 2;
                triangles[i * 6] = v;
                triangles[i * 6 + 1] = v + 2;
                triangles[i * 6 + 2] = v + 1;
                triangles[i * 6 + 3] = v + 1;
                triangles[i * 6 + 4] = v + 2;
                triangles[i * 6 + 5] = v + 3;
            }
            // Triangles are set after the vertices they index.
            Mesh mesh = new Mesh { name = "WritingSystem_Stroke", vertices = vertices, normals = vertexNormals, uv = uv, colors = colors, triangles = triangles };
            GameObject ribbon = new GameObject("WritingSystem_Stroke");
            // At the root's origin, so the root-space points land where they were written.
            ribbon.transform.SetParent(root, false);
            ribbon.AddComponent<MeshFilter>().sharedMesh = mesh;
            ribbon.AddComponent<MeshRenderer>().sharedMaterial = InkMaterials.Get(Color, style);
            _built.Add(ribbon);
            _built.Add(mesh);
        }
    }
}
