/*
 * Keeps one terrain texture layer: a base texture plus a per-texel alpha mask, held both as a
 * Color array in memory and as an A8R8G8B8 device texture. A layer is built either from a
 * deserialized TerrainLayerDesc, whose packed ARGB ints are copied in and uploaded, or from
 * explicit settings, in which case the mask is computed from the terrain by the TexGen rule. Paint
 * edits the in-memory alpha with a circular brush and re-uploads it. Each upload locks mip level 0
 * and then regenerates the lower mip levels.
 */
namespace World
{
    using System;
    using System.IO;
    using System.Drawing;

    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    using ScreenLib;
    using FileLib;
    using DebugLib;


    public class TextureLayer
    {
        private string name;
        /// <summary>
        /// World the mask is derived from and painted against. It supplies size, spacing, heights,
        /// normals and ray intersection, and is reused when ReadFile re-initialises the layer.
        /// </summary>
        private WorldManager TM;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
		
        public ScreenTexture LayerTexture
        {
            get { return baseTexture; }
        }

        public ScreenTexture AlphaMask
        {
            get { return alphaMask; }
        }

        public int Width
        {
            get { return alphaWidth; }
        }

        public int Height
        {
            get { return alphaHeight; }
        }

        /// <summary>
        /// Returns the live array, not a copy, laid out row-major as x + y*Width.
        /// </summary>
        public Color [] AlphaMap
        {
            get
            {
                return alphaMap;
            }
        }

        public TexGen TexGenMode
        {
            get { return genMode; }
            set { genMode = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        ScreenTexture baseTexture = null;
        ScreenTexture alphaMask = null;
        Color [] alphaMap = null;
        int alphaWidth = 0;
        int alphaHeight = 0;
        TexGen genMode = TexGen.User;
        /// <summary>
        /// Kept so ReadFile can rebuild the layer on the same screen. ReadFile therefore needs a
        /// layer that was already constructed.
        /// </summary>
        public ScreenManager screenRef = null;

        public TextureLayer( 
			ScreenManager screen, 
			WorldManager tm, 
			TerrainLayerDesc desc,
			IProgressIndicator progress
		)
        {
            Init(screen, tm, desc, progress);
        }

        private void Init(ScreenManager screen, WorldManager tm, TerrainLayerDesc desc, IProgressIndicator progress)
        {
			name = desc.name;
			// The base texture is looked up through the screen's own TM by name, which is separate
			// from the WorldManager field.
			baseTexture = screen.TM.ReserveSpace(desc.textureName);
			TM = tm;
			genMode = desc.texgenrule;
			screenRef = screen;
            alphaWidth = desc.width;
            alphaHeight = desc.height;

            // Each int in desc.data is a packed ARGB value, turned back into a Color in the same
            // row-major order.
            alphaMap = new Color[alphaWidth*alphaHeight];
            if (progress != null) progress.Reset( "Opening layer: " + desc.name );
            for (int y = 0; y < alphaHeight; y++)
            {
                for (int x = 0; x < alphaWidth; x++)
                {
                    // Progress runs from 0 toward 1 as the row-major index advances. For example,
                    // on a 4x4 map, texel (1,2) reports 9/16.
                    if (progress != null) progress.Percentage = (x+y*alphaWidth)/(float)(alphaWidth*alphaHeight);
                    alphaMap[x+y*alphaWidth] = Color.FromArgb( desc.data[x+y*alphaWidth] );
                }
            }
            if (progress != null) progress.Reset();
			// The mask must exist and alphaMap must be filled before the upload below, which
			// copies the map into the texture.
			alphaMask = new ScreenTexture( 
				screen, 
				alphaWidth, 
				alphaHeight, 
				Format.A8R8G8B8, 
				false );
            UpdateDeviceTextures(0,0,alphaWidth,alphaHeight);
        }

        public TextureLayer(ScreenManager screen, WorldManager tm, string layerName,
             int w, int h, ScreenTexture layertexture, TexGen rules, 
             bool showgrass, ScreenTexture grasstexture, float grassheight )
        {
            Init(screen,tm,layerName,w,h,layertexture,rules,showgrass,grasstexture,grassheight);
        }

        private void Init(ScreenManager screen, WorldManager tm, string layerName,
            int w, int h, ScreenTexture layertexture, TexGen rules, 
            bool grass, ScreenTexture grasstexture, float height )
        {
            name = layerName;
            baseTexture = layertexture;
            TM = tm;
            genMode = rules;
            screenRef = screen;
            alphaMask = new ScreenTexture( screen, w,h, Format.A8R8G8B8, false );
            // The size comes from level 0 of the created texture rather than from w and h, so the
            // in-memory map always matches the surface that gets locked.
            SurfaceDescription sd = alphaMask.DXT.GetLevelDescription(0);
            alphaWidth = sd.Width;
            alphaHeight = sd.Height;
            alphaMap = new Color[alphaWidth*alphaHeight];
            // alphaMap is still all zero here, so under TexGen.User the generated mask starts with
            // alpha 0 everywhere.
            GenerateDeviceTexture(null);
        }

        public void GenerateDeviceTexture( IProgressIndicator progress )
        {
            float spacing = TM.Spacing;
            float tw = TM.Width;
            float th = TM.Height;

            if (progress != null) progress.TextMessage = "Generating device textures for layer: " + Name;
            alphaMask.DXT.AutoGenerateFilterType = TextureFilter.Point;
            // The locked surface comes back as a [row, column] uint array, so writes below use
            // data[y, x].
            uint [,] data = (uint [,]) alphaMask.DXT.LockRectangle( typeof(uint), 0, LockFlags.None,
                new int[2] { alphaHeight,alphaWidth } );


            SurfaceDescription desc = alphaMask.DXT.GetLevelDescription(0);

            int texw = desc.Width;
            int texh = desc.Height;

            Random random = new Random(0);
            Vector3 normal;

            // Maps a texel to a terrain grid index; multiplying by spacing then gives world units.
            // For example, a 256-wide terrain on a 512-wide texture gives factor 0.5.
            float factor = tw/texw;
            float height = 1;
            float altpower = 1;

            for (int y = 0; y < texh; y++)
            {
                for (int x = 0; x < texw; x++)
                {
                    int wx = (int) (x*factor);
                    int wy = (int) (y*factor);

                    altpower = 1;

                    // Every branch yields a value that is inverted at the end. In User mode the
                    // two inversions cancel, so the stored alpha is kept, give or take float
                    // rounding, and RGB becomes the same grey.
                    if (genMode == TexGen.User)
                        height = 1.0f - alphaMap[x+y*texw].A/255.0f;

                    else if (genMode == TexGen.Slope)
                    {
                        // The up component of the normal, smoothed over 200 units, is boosted and
                        // raised to the 4th power. With Y=0.8 the result is (0.8*1.25)^4*0.5 =
                        // 0.5, giving alpha about 127. Flat ground (Y=1) gives 1.22, which is
                        // clamped to 1 and yields alpha 0.
                        height = TM.GetSmoothedNormal( 
                            x*factor*spacing, 
                            y*factor*spacing, 200 ).Y;
                        height *= 1.25f;
                        height = (float)Math.Pow(height,4);
                        height *= 0.5f;
                        if (height>1) height = 1;
                    }
                    else if (genMode == TexGen.WaterHeight)
                    {
                        float z = TM.GetTerrainHeight( 
                            x*factor*spacing, 
                            y*factor*spacing, 
                            out normal );
                        // Below the water the alpha is 255. It falls off cubically over the first
                        // 50 units above the water: 25 units up gives 0.125, which inverts to
                        // alpha 223. From 50 units up the alpha is 0.
                        float rz = (z - TM.WaterHeight);
                        if (z < TM.WaterHeight)
                            height = 0;
                        else if (rz <= 50)
                            height = (float)Math.Pow(rz/50,3);
                        else
                            height = 1;
                    }	
                    else
                       height = 0;
                    height = 1.0f - height;
                    
                    float xgrad = height*255;
                                     
                    alphaMap[x+y*texw] = Color.FromArgb(
                        (int)(height*255), (int)xgrad, (int)xgrad, (int)xgrad );

                    // The same grey ARGB value goes to the device texel, so the in-memory map and
                    // the texture agree after generation.
                    data[y, x] = (uint)Color.FromArgb(
                        (int)(height*255), (int)xgrad, (int)xgrad, (int)xgrad ).ToArgb();
                    
                    if (progress != null)
                        progress.Percentage = ( x+y*texw )/(float)(texw*texh);
                }
            }

            alphaMask.DXT.UnlockRectangle(0);
            // Lower mip levels are rebuilt from level 0 only after the unlock, so they reflect the
            // new data.
            alphaMask.DXT.GenerateMipSubLevels();

            if (progress != null)
            {
                progress.TextMessage = "Done";
                progress.Percentage = 0;
            }
        }

        /// <summary>
        /// Copies the whole alpha map into level 0 of the mask and then rebuilds the mip chain with
        /// linear filtering.
        /// </summary>
        private void UpdateDeviceTextures( int x0, int y0, int w, int h )
        {
            alphaMask.DXT.AutoGenerateFilterType = TextureFilter.Linear;
            uint [,] data = (uint [,]) alphaMask.DXT.LockRectangle( typeof(uint), 0, LockFlags.None,
                new int[2] { alphaHeight,alphaWidth } );


            for (int y = 0; y < alphaHeight; y++)
                for (int x = 0; x < alphaWidth; x++)
                {
                    data[y, x] = (uint)alphaMap[x+y*Width].ToArgb();
                }

            alphaMask.DXT.UnlockRectangle(0);
            alphaMask.DXT.GenerateMipSubLevels();
        }

        public void Paint( float x, float y, int radius, int material )
        {
            // Painting only applies to user-authored masks. Generated modes would be overwritten
            // on regeneration.
            if (genMode != TexGen.User)
                return;

            Vector3 pos;
            float dist = 0;
            if (TM.IntersectTerrain( x,y,3000, out pos))
            {
                // The hit point is turned into a 0..1 fraction of the terrain's world extent, with
                // Z used for rows. For example, X=1280 on a terrain 256 wide with spacing 10 gives
                // 0.5, which is column 256 of a 512-wide mask.
                float pw = pos.X/(TM.Width*TM.Spacing);
                float ph = pos.Z/(TM.Height*TM.Spacing);

                int px = (int)(pw*alphaWidth);
                int py = (int)(ph*alphaHeight);

                // Hits outside the mask are ignored entirely, with no partial brush at the edge.
                if (px >= 0 && px < alphaWidth &&
                    py >= 0 && py < alphaHeight )
                {
                    int tx0 = px-radius;
                    int ty0 = py-radius;
                    int tx1 = px+radius;
                    int ty1 = py+radius;

                    // The brush box is clipped to the mask. The upper bounds are exclusive, so the
                    // row and column at exactly px+radius are never touched.
                    if (tx0 < 0) tx0 = 0;
                    if (ty0 < 0) ty0 = 0;
                    if (tx1 > alphaWidth) tx1 = alphaWidth;
                    if (ty1 > alphaHeight) ty1 = alphaHeight;

                    for (int cy = ty0; cy < ty1; cy++)
                    {
                        for (int cx = tx0; cx < tx1; cx++)
                        {
                            dist = (cx-px)*(cx-px)+(cy-py)*(cy-py);
                            if ( dist < radius*radius)
                            {
                                // Falloff is linear in squared distance: 1 at the centre, 0.5 at
                                // dist = r²/2, which changes alpha by 16.
                                float ratio = 1.0f - dist/(radius*radius);

                                float pixel = alphaMap[cx+cy*alphaWidth].A;
                                // Material 0 erases, material 1 adds, and the step is at most 32
                                // per call. Any other material leaves alpha unchanged but still
                                // resets RGB to white below.
                                if (material == 0)
                                    pixel -= ratio*32;
                                if (material == 1)
                                    pixel += ratio*32;
                                if (pixel > 255) pixel = 255;
                                if (pixel < 0) pixel = 0;
                                alphaMap[cx+cy*alphaWidth] = Color.FromArgb(
                                    (byte)pixel, 255,255,255);

                            }
                        }
                    }
 
                    // Re-uploads the mask so the stroke shows on the device.
                    UpdateDeviceTextures( tx0, ty0, radius*2,radius*2 );
                }

            }

        }

        public void ReadFile( FileStream fs, System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin )
        {
            // Replaces all layer state with the stored descriptor, reusing the screen and world
            // from the earlier construction, and reports no progress.
            Init( screenRef, TM, (TerrainLayerDesc) bin.Deserialize( fs ), null );
        }

        public void WriteFile( FileStream fs, System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin )
        {
            // The descriptor is built from the current layer and written with the caller's
            // formatter at the stream's current position.
            TerrainLayerDesc desc = new TerrainLayerDesc( this );
            bin.Serialize( fs, desc );
        }

        /// <summary>
        /// Writes a headerless dump of alpha bytes only, one per texel in row-major order,
        /// Width*Height bytes in total. RGB is dropped.
        /// </summary>
        public void WriteData( string filename )
        {
            FileStream fs = File.Create(filename); 
            for (int i = 0; i < alphaWidth*alphaHeight; i++)
                fs.WriteByte( AlphaMap[i].A );
            fs.Close();
        }

        public void WriteToXml(System.Xml.XmlTextWriter tw)
        {
			// Writes only the layer's settings and size. The alpha data itself is not included in
			// the XML.
			tw.WriteStartElement("","Layer","");
			tw.WriteStartElement("","Name","");tw.WriteString(Name);tw.WriteEndElement();
			tw.WriteStartElement("","TextureName", "");tw.WriteString(LayerTexture.Name);tw.WriteEndElement();
			tw.WriteStartElement("","TexGenRule", ""); tw.WriteString(TexGenMode.ToString());tw.WriteEndElement();
			tw.WriteStartElement("","Width","");tw.WriteString("" + Width);tw.WriteEndElement();
			tw.WriteStartElement("","Height","");tw.WriteString("" + Height);tw.WriteEndElement();
			tw.WriteEndElement();
        }
    }
}
