/*
 * Serializable snapshot of a TextureLayer: its name, texture name, size, texture generation rule,
 * and alpha map flattened to ARGB integers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.DirectX.Direct3D;

using ScreenLib;

namespace World
{
    [Serializable]
    public class TerrainLayerDesc
    {
        public string name;
        public string textureName;

        public int width;
        public int height;

        public TexGen texgenrule;
        public int[] data;

        public TerrainLayerDesc(TextureLayer l)
        {
            name = l.Name;
            textureName = l.LayerTexture.Name;

            width = l.Width;
            height = l.Height;

            texgenrule = l.TexGenMode;

            // data holds width*height colours in the order AlphaMap enumerates them. If either
            // dimension is zero or negative, data is null.
            if ((width > 0) && (height > 0))
            {
                data = new int[(width * height)];

                int i = 0;
                foreach (Color c in l.AlphaMap)
                {
                    data[i] = c.ToArgb();
                    i++;
                }
            }
            else
                data = null;
        }
    }
}
