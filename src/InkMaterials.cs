/*
 * Builds and caches one Unity material per ink style and 8-bit color for the writing strokes. Get
 * packs style and color into an int key, then returns the cached material or makes one through
 * CreateMarker or CreateNeon. New materials and the shared grain texture are kept across scene
 * loads. Shaders are looked up by name and remembered in static fields once found. The lit marker
 * falls back to an unlit shader, and built-in (non-URP) unlit shaders get a plain tint instead of
 * the ink color. The setters write only properties the shader has, so the same calls serve URP and
 * built-in shaders.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WritingSystem
{
    /// <summary>
    /// Cached ink materials. Styles:
    ///   Marker    — lit (URP/Lit), smoothness 0.35 + environment reflections, double-sided,
    ///               with a paper-grain texture
    ///   NeonCore  — unlit, ×4 HDR core
    ///   NeonGlow  — ×1.6 underlay, transparent (3001)
    ///   Laser     — unlit, exact color
    /// </summary>
    internal static class InkMaterials
    {
        /// <summary>
        /// The numeric value of a style is shifted into the top byte of the cache key in Get, so
        /// each style keeps its own materials for the same color.
        /// </summary>
        public enum Style
        {
            Marker = 0,
            NeonCore,
            NeonGlow,
            Laser,
        }

        /// <summary>
        /// Multipliers that CreateNeon applies to the color channels; Laser uses 1, so it keeps the
        /// exact color.
        /// </summary>
        private const float NeonIntensity = 4f;
        private const float GlowIntensity = 1.6f;
        private const float MarkerSmoothness = 0.35f;
        /// <summary>
        /// Keyed by the packed style and color int from Get; it lives for the whole process because
        /// the materials are marked not to unload.
        /// </summary>
        private static readonly Dictionary<int, Material> _cache = new Dictionary<int, Material>();
        private static Shader _unlit;
        private static Shader _lit;
        /// <summary>
        /// Set before the first lit search, so a failed search is remembered too and FindLitShader
        /// searches and logs only once.
        /// </summary>
        private static bool _litSearched;
        /// <summary>
        /// Built on first use and shared by every marker material, whichever shader it ends up on.
        /// </summary>
        private static Texture2D _markerTexture;

        public static Material Get(Color color, Style style = Style.Marker)
        {
            // Each channel is truncated to 0..255 and alpha is ignored, so colors closer than
            // 1/255 share a material. Example: opaque red Marker gives 255<<16 = 16711680, and the
            // same red as NeonCore adds 1<<24 to give 33488896.
            int key = ((int)style << 24) | ((int)(color.r * 255) << 16) | ((int)(color.g * 255) << 8) | (int)(color.b * 255);
            // A cached material that Unity has destroyed compares equal to null, so it is rebuilt
            // and replaces the stale entry.
            if (_cache.TryGetValue(key, out Material m) && m != null)
                return m;
            m = style == Style.Marker ? CreateMarker(color) : CreateNeon(color, style);
            m.hideFlags = HideFlags.DontUnloadUnusedAsset;
            Object.DontDestroyOnLoad(m);
            _cache[key] = m;
            return m;
        }

        private static Material CreateMarker(Color color)
        {
            Shader shader = FindLitShader();
            Material m;
            if (shader != null)
            {
                m = new Material(shader);
                SetColor(m, color);
                SetTexture(m, MarkerTexture());
                // Both the URP and built-in property names are written; SetFloat skips whichever
                // the shader does not have.
                SetFloat(m, "_Smoothness", MarkerSmoothness);
                SetFloat(m, "_Glossiness", MarkerSmoothness);
                SetFloat(m, "_Metallic", 0f);
                SetFloat(m, "_Cull", 0f);              // off = double-sided
                SetFloat(m, "_EnvironmentReflections", 1f);
            }
            else
            {
                // No lit URP shader on this build: unlit fallback, still gets the grain texture.
                Shader unlit = FindUnlitShader();
                m = new Material(unlit);
                // The same check as in CreateNeon: any shader whose name does not start with the
                // URP prefix is treated as built-in.
                bool unlitBuiltIn = !unlit.name.StartsWith("Universal Render Pipeline");
                // A built-in unlit shader gets a white tint rather than the ink color, so the
                // material adds only the grain texture's luminance and alpha.
                SetColor(m, unlitBuiltIn ? Color.white : color);
                SetTexture(m, MarkerTexture());
                if (!unlitBuiltIn)
                    MakeUrpTransparent(m);
            }
            m.name = "WritingSystem_Marker";
            return m;
        }

        /// <summary>128×32 paper-grain texture: a 1D ridge pattern running along U plus a touch of
        /// high-frequency pixel noise, darker and fading out towards the V edges.
        /// U wraps (seamless over any length); V clamps.</summary>
        private static Texture2D MarkerTexture()
        {
            if (_markerTexture != null)
                return _markerTexture;
            const int w = 128, h = 32;
            Color32[] px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                // Distance from the texture's center row, normalized: row 16 of 32 gives 0.03125
                // and row 0 gives 0.96875.
                float across = Mathf.Abs((y + 0.5f) / h - 0.5f) * 2f; // 0 middle .. 1 edge
                // Every factor in v is at most 1: band lies in (0.9, 1], run in (0.95, 1] and
                // noise in (0.97, 1], so the product never exceeds 1 before the edge darkening.
                float band = 0.9f + 0.1f * Smooth1D(y * 0.55f, 17);
                for (int x = 0; x < w; x++)
                {
                    float run = 0.95f + 0.05f * Smooth1D(x * 0.08f, 91);
                    float noise = 0.97f + 0.03f * Hash(x * 31 + y * 197);
                    float v = band * run * noise;
                    // The outer 28% of each half darkens linearly, down to a factor of 0.78 at
                    // across = 1.
                    if (across > 0.72f)
                        v *= Mathf.Lerp(1f, 0.78f, (across - 0.72f) / 0.28f);
                    // Alpha fades only in the outer 12%. Example: row 0 (across 0.96875) gives 1 -
                    // 0.55 × 0.74 ≈ 0.59, which is stored as byte 151.
                    float alpha = across > 0.88f ? Mathf.Lerp(1f, 0.45f, (across - 0.88f) / 0.12f) : 1f;
                    byte lum = (byte)(Mathf.Clamp01(v) * 255f);
                    px[y * w + x] = new Color32(lum, lum, lum, (byte)(alpha * 255));
                }
            }
            // The last argument requests mipmaps, which Apply fills from the pixel data below.
            _markerTexture = new Texture2D(w, h, TextureFormat.RGBA32, true);
            _markerTexture.name = "WritingSystem_MarkerTex";
            _markerTexture.wrapModeU = TextureWrapMode.Repeat;
            _markerTexture.wrapModeV = TextureWrapMode.Clamp;
            _markerTexture.filterMode = FilterMode.Trilinear;
            _markerTexture.anisoLevel = 4;
            _markerTexture.SetPixels32(px);
            // The CPU copy stays readable after upload because makeNoLongerReadable is false.
            _markerTexture.Apply(updateMipmaps: true, makeNoLongerReadable: false);
            _markerTexture.hideFlags = HideFlags.DontUnloadUnusedAsset;
            Object.DontDestroyOnLoad(_markerTexture);
            return _markerTexture;
        }

        private static float Hash(int n)
        {
            n = (n << 13) ^ n;
            // Integer arithmetic wraps on overflow; the mask clears the sign bit, and dividing by
            // 2^30 and halving maps the result to [0, 1), so the return lies in (0, 1].
            return 1f - ((n * (n * n * 15731 + 789221) + 1376312589) & 0x7fffffff) / 1073741824f * 0.5f;
        }

        /// <summary>Smoothstep-interpolated 1D value noise in (0, 1].</summary>
        private static float Smooth1D(float x, int seed)
        {
            int xi = Mathf.FloorToInt(x);
            float f = x - xi;
            // The smoothstep weight has zero slope at each integer, so neighboring segments join
            // without kinks.
            f = f * f * (3f - 2f * f);
            // The seed shifts the lattice index, so the band and run patterns draw from different
            // hash values.
            return Mathf.Lerp(Hash(xi + seed * 1013), Hash(xi + 1 + seed * 1013), f);
        }

        private static Material CreateNeon(Color color, Style style)
        {
            Shader unlit = FindUnlitShader();
            bool unlitBuiltIn = !unlit.name.StartsWith("Universal Render Pipeline");
            // Example: color (0.5, 0.2, 1) as NeonCore becomes (2, 0.8, 4), an HDR value above 1.
            // On a built-in shader it becomes a grey (4, 4, 4) instead.
            float intensity = style == Style.NeonGlow ? GlowIntensity : (style == Style.NeonCore ? NeonIntensity : 1f);
            Color c = unlitBuiltIn
                ? new Color(intensity, intensity, intensity, 1f)
                : new Color(color.r * intensity, color.g * intensity, color.b * intensity, color.a);
            Material m = new Material(unlit);
            m.name = "WritingSystem_Neon_" + style;
            SetColor(m, c);
            if (style == Style.NeonGlow)
            {
                if (!unlitBuiltIn)
                    MakeUrpTransparent(m);
                // Assigned after MakeUrpTransparent, which sets 3000, so the glow ends up at 3001
                // on both shader kinds.
                m.renderQueue = 3001;
            }
            return m;
        }

        private static void SetColor(Material m, Color c)
        {
            // Both the URP and built-in names are set where present, so one call serves either
            // shader family.
            if (m.HasProperty("_BaseColor"))
                m.SetColor("_BaseColor", c);
            if (m.HasProperty("_Color"))
                m.SetColor("_Color", c);
        }

        private static void SetTexture(Material m, Texture2D t)
        {
            if (m.HasProperty("_BaseMap"))
                m.SetTexture("_BaseMap", t);
            if (m.HasProperty("_MainTex"))
                m.SetTexture("_MainTex", t);
        }

        private static void SetFloat(Material m, string name, float value)
        {
            if (m.HasProperty(name))
                m.SetFloat(name, value);
        }

        private static void MakeUrpTransparent(Material material)
        {
            // These writes go through without HasProperty checks, so they only matter on a shader
            // that has these URP properties; it is called only when the shader is not built-in.
            material.SetFloat("_Surface", 1f);    // transparent
            material.SetFloat("_Blend", 0f);      // alpha
            material.SetFloat("_SrcBlend", 5f);   // SrcAlpha
            material.SetFloat("_DstBlend", 10f);  // OneMinusSrcAlpha
            material.SetFloat("_ZWrite", 0f);
            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.SetOverrideTag("RenderType", "Transparent");
            // Callers may raise the queue afterwards, as CreateNeon does for the glow.
            material.renderQueue = 3000;
        }

        private static Shader FindLitShader()
        {
            if (_litSearched)
                return _lit;
            _litSearched = true;
            string[] names = { "Universal Render Pipeline/Lit", "Universal Render Pipeline/Simple Lit" };
            for (int i = 0; i < names.Length; i++)
            {
                Shader s = Shader.Find(names[i]);
                // isSupported rejects shaders that exist but cannot run on the current graphics
                // device, so the next name is tried.
                if (s != null && s.isSupported)
                {
                    _lit = s;
                    break;
                }
            }
            // Logged only on the first search; the fallback name shown comes from FindUnlitShader,
            // which is the shader CreateMarker will then use.
            WritingMod.Instance?.LoggerInstance.Msg("WritingSystem: marker ink uses "
                + (_lit != null ? _lit.name + " (lit)" : FindUnlitShader().name + " (unlit fallback)"));
            return _lit;
        }

        private static Shader FindUnlitShader()
        {
            // Only a non-null result is cached, so if no shader is found at all the search repeats
            // on the next call.
            if (_unlit != null)
                return _unlit;
            // Tried in this order; a URP project without the built-in shaders reaches the URP
            // Unlit entry.
            string[] names = { "Sprites/Default", "UI/Default", "Universal Render Pipeline/Unlit" };
            for (int i = 0; i < names.Length; i++)
            {
                Shader s = Shader.Find(names[i]);
                if (s != null && s.isSupported)
                {
                    _unlit = s;
                    return _unlit;
                }
            }
            _unlit = Shader.Find("Standard");
            return _unlit;
        }
    }
}
