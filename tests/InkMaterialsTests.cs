/*
 * Checks the materials InkMaterials.Get returns for an ink colour and style. It covers the lit
 * marker material with its generated texture, the grey unlit materials of the neon and laser
 * styles, the per-colour cache and its rebuild after destruction, and the edge fade of the marker
 * texture.
 */
using UnityEngine;
using Xunit;

namespace WritingSystem.Tests
{
    public class InkMaterialsTests
    {
        [Fact]
        public void MarkerIsLitWithTheInkColourAndMarkerTexture()
        {
            Color ink = new Color(0.2f, 0.4f, 0.6f, 1f);
            Material m = InkMaterials.Get(ink);
            Assert.Equal("Universal Render Pipeline/Lit", m.shader.name);
            Assert.Equal(ink, m.GetColor("_BaseColor"));
            Assert.Equal("WritingSystem_MarkerTex", m.GetTexture("_BaseMap").name);
            Assert.Equal(0.35f, m.GetFloat("_Smoothness"));
            Assert.Equal(0f, m.GetFloat("_Cull"));
            Assert.Equal(1f, m.GetFloat("_EnvironmentReflections"));
        }

        [Theory]
        [InlineData((int)InkMaterials.Style.NeonCore, 4f, 2000)]
        [InlineData((int)InkMaterials.Style.NeonGlow, 1.6f, 3001)]
        [InlineData((int)InkMaterials.Style.Laser, 1f, 2000)]
        public void NeonStylesUseTheBuiltInUnlitShaderWithAGreyIntensity(int style, float intensity, int queue)
        {
            Material m = InkMaterials.Get(new Color(1f, 0f, 0f, 1f), (InkMaterials.Style)style);
            Assert.Equal("Sprites/Default", m.shader.name);
            Assert.Equal(new Color(intensity, intensity, intensity, 1f), m.GetColor("_Color"));
            Assert.Equal(queue, m.renderQueue);
        }

        [Fact]
        public void SameEightBitColourSharesOneMaterialUntilItIsDestroyed()
        {
            Material first = InkMaterials.Get(new Color(0.5f, 0.25f, 0.125f, 1f), InkMaterials.Style.Laser);
            // 0.5 and 0.501 scale to 127.5 and 127.76 of 255, which gives the same byte. Alpha 1
            // against 0.3 still shares the material, while a different style does not.
            Assert.Same(first, InkMaterials.Get(new Color(0.501f, 0.2505f, 0.1251f, 0.3f), InkMaterials.Style.Laser));
            Assert.NotSame(first, InkMaterials.Get(new Color(0.5f, 0.25f, 0.125f, 1f), InkMaterials.Style.NeonCore));

            // Destroy takes effect at once here, so the cached material now compares equal to null
            // and Get has to build a replacement.
            Object.Destroy(first);
            Material again = InkMaterials.Get(new Color(0.5f, 0.25f, 0.125f, 1f), InkMaterials.Style.Laser);
            Assert.True(again != null);
            Assert.NotSame(first, again);
        }

        [Fact]
        public void MarkerTextureFadesAtTheEdges()
        {
            Texture2D texture = InkMaterials.Get(Color.white).GetTexture("_BaseMap");
            Color32[] pixels = texture.GetPixels32();
            Assert.Equal((128, 32), (texture.width, texture.height));
            Assert.Equal(151, pixels[0].a);
            // Index 16 * 128 is column 0 of row 16, the middle of 32 rows, and it is opaque.
            // Column 0 of row 0 is 151, so the fade runs across the 32-pixel height.
            Assert.Equal(255, pixels[16 * 128].a);
        }
    }
}
