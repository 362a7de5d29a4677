/*
 * Draws a flat, translucent water plane at a set height over the terrain, either plainly textured
 * or with a screen-space refraction effect. The two constructors that take a ScreenManager get the
 * sea level and water texture either from their arguments or from a Sea XML node. That node has
 * the same shape SaveXML writes. Both constructors also build a procedural 512×512 bump map.
 * Update turns the timer into a scaled 2×2 rotation in bumpMat, which DrawWaterRefracted hands to
 * the Direct3D bump-environment stage so the bump map shifts lookups into renderTexture. Both draw
 * methods set device state, call DrawWaterGeometry for one quad sized from the WorldManager, then
 * turn blending off and lighting and depth writes back on.
 */
using System;
using System.Xml;
using Microsoft.DirectX;

namespace World
{
	public partial class Ocean
	{
		private ScreenLib.ScreenManager screen;
		private WorldManager refTM;

		//Water vars
		private ScreenLib.ScreenTexture waterTexture = null;
		/// <summary>
		/// Stays 0 when the XML node has no SeaLevel child.
		/// </summary>
		private float seaLevel = 0.0f;

		// refraction effect vars
		private ScreenLib.ScreenTexture bumpMap = null;
		/// <summary>
		/// Only M11, M12, M21 and M22 are used. They are zero until Update runs, and a zero matrix
		/// scales every bump offset to nothing, so the refraction lookup is not shifted.
		/// </summary>
		private Matrix bumpMat;

		public float SeaLevel
		{
			get { return seaLevel; }
			set { seaLevel = value; }
		}
		public string WaterTexture
		{
			get { return waterTexture.Name; }
		}
		/// <summary>
		/// Leaves screen, refTM and both textures null, so the draw and save methods need an object
		/// built by one of the other constructors.
		/// </summary>
		public Ocean()
		{
		}
		public Ocean(ScreenLib.ScreenManager s, float sealevel, WorldManager tm)
		{
			screen = s;
			refTM = tm;
			seaLevel = sealevel;
			// Starts the bump rotation at zero; Update must run before the refraction visibly
			// moves.
			bumpMat = Matrix.Zero;
			waterTexture = screen.TM.ReserveSpace("..\\base\\art\\land\\water.bmp");
			InitBumpTexture();
		}

		public Ocean(ScreenLib.ScreenManager s, XmlNode node, WorldManager tm)
		{
			screen = s;
			refTM = tm;
			// Child names are compared lower-cased, so the SeaLevel and WaterTexture elements
			// written by SaveXML match. Other children are ignored.
			foreach(XmlNode n1 in node.ChildNodes)
			{
				// float.Parse uses the current culture, as does the string concatenation SaveXML
				// uses to write the value, so a file reads back under the culture it was saved in.
				if(n1.LocalName.ToLower() == "sealevel")
					seaLevel = float.Parse(n1.InnerText);
				if(n1.LocalName.ToLower() == "watertexture")
					waterTexture = screen.TM.ReserveSpace(n1.InnerText);
			}
			InitBumpTexture();
		}
		public void InitBumpTexture()
		{
			int size_x = 512;
			int size_y = 512;
			// V8U8 gives each texel two signed 8-bit components, the offsets the bump-environment
			// stage in DrawWaterRefracted reads.
			bumpMap = new ScreenLib.ScreenTexture(screen, size_x, size_y, Microsoft.DirectX.Direct3D.Format.V8U8, false);


			Microsoft.DirectX.Direct3D.Texture tex = bumpMap.DXT;

			// Lock the surface to get pixel data
			int pitch;
			// The lock returns a stream into level 0 that the loops below fill texel by texel, row
			// after row, before UnlockRectangle hands it back.
			Microsoft.DirectX.GraphicsStream gstr = tex.LockRectangle(0, 0, out pitch);
			byte f,g;
			for(int j=0;j<size_y;j++)
			{
				for(int i=0;i<size_x;i++)
				{
					// ti and tj run from -0.5 to just under 0.5, so the centre texel (256, 256)
					// sits at 0, 0.
					float ti = (float)i/size_x - 0.5f;
					float tj = (float)j/size_y - 0.5f;
	
					// SINE WAVECREST, FADE AWAY FROM CENTER
		
					float radius = (float) Math.Sqrt(ti*ti+tj*tj);
					// Each channel sums a ring wave around the centre that fades with distance
					// (exp(-5r)) and two straight diagonal waves. At the centre, f = 64 + 32 + 16
					// = 112 and g, built from sines, is 0 + 0 + 0 = 0.
					f = (byte)(64.0f*(float)Math.Cos(300.0f*radius)*(float)Math.Exp(-radius*5.0f));
					f += (byte)(32.0f*(float)Math.Cos(150.0f*(ti+tj)));
					f += (byte)(16.0f*(float)Math.Cos(140.0f*(ti*0.85f-tj)));
					g = (byte)(64.0f*(float)Math.Sin(300.0f*radius)*(float)Math.Exp(-radius*5.0f));
					g += (byte)(32.0f*(float)Math.Sin(150.0f*(ti+tj)));
					g += (byte)(16.0f*(float)Math.Sin(140.0f*(ti*0.85f-tj)));


					// f then g fill the texel's two bytes.
					gstr.Write(f); gstr.Write(g);

				}
			}
			// Must follow the loops; the texture cannot be set on the device while it is still
			// locked.
			tex.UnlockRectangle(0);

		}
		/// <summary>
		/// Writes Sea with SeaLevel and WaterTexture children, the shape the XmlNode constructor
		/// reads back.
		/// </summary>
		public void SaveXML(XmlTextWriter tw)
		{
			tw.WriteStartElement("","Sea","");
			tw.WriteStartElement("","SeaLevel","");
			tw.WriteString("" + seaLevel);
			tw.WriteEndElement();
			tw.WriteStartElement("","WaterTexture","");
			tw.WriteString(waterTexture.Name);
			tw.WriteEndElement();
			tw.WriteEndElement();
		}
		public void Update(ScreenLib.HPTimer timer)
		{
			// Rotates the scale-0.04 matrix at 2 radians per time unit. At time 0, M11 = M22 =
			// 0.04 and M12 = M21 = 0. A quarter turn later the cosine terms are 0 and the sine
			// terms are ±0.04.
			float BUMP_SCALE = 0.04f;
			bumpMat.M11 = BUMP_SCALE*(float)Math.Cos(timer.CurrentTime*2.0);
			bumpMat.M12 = -BUMP_SCALE*(float)Math.Sin(timer.CurrentTime*2.0);
			bumpMat.M21 = BUMP_SCALE*(float)Math.Sin(timer.CurrentTime*2.0);
			bumpMat.M22 = BUMP_SCALE*(float)Math.Cos(timer.CurrentTime*2.0);



		}
		public void DrawWater()
		{
			// Source-alpha blending lets the terrain show through the water in proportion to the
			// quad's alpha.
			screen.device.RenderState.AlphaBlendEnable = true;
			screen.device.RenderState.AlphaBlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
			screen.device.RenderState.AlphaSourceBlend = Microsoft.DirectX.Direct3D.Blend.SourceAlpha;
			screen.device.RenderState.AlphaDestinationBlend = Microsoft.DirectX.Direct3D.Blend.InvSourceAlpha;
			screen.device.RenderState.SourceBlend = Microsoft.DirectX.Direct3D.Blend.SourceAlpha;
			screen.device.RenderState.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.InvSourceAlpha;
			screen.device.RenderState.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;


			// Modulate2X doubles texture times vertex colour. With the quad's grey of 128,
			// 2·128/255 ≈ 1.004, so colour is nearly the texture's own. Alpha 160 gives ≈1.25
			// times the texture alpha, clamped at 1.
			screen.device.TextureState[0].ColorOperation = Microsoft.DirectX.Direct3D.TextureOperation.Modulate2X;
			screen.device.TextureState[0].ColorArgument1 = Microsoft.DirectX.Direct3D.TextureArgument.TextureColor;
			screen.device.TextureState[0].ColorArgument2 = Microsoft.DirectX.Direct3D.TextureArgument.Diffuse;
			screen.device.TextureState[0].AlphaOperation = Microsoft.DirectX.Direct3D.TextureOperation.Modulate2X;
			screen.device.TextureState[0].AlphaArgument1 = Microsoft.DirectX.Direct3D.TextureArgument.TextureColor;
			screen.device.TextureState[0].AlphaArgument2 = Microsoft.DirectX.Direct3D.TextureArgument.Diffuse;
			screen.device.TextureState[1].ColorOperation = Microsoft.DirectX.Direct3D.TextureOperation.Disable;
			screen.device.TextureState[1].AlphaOperation = Microsoft.DirectX.Direct3D.TextureOperation.Disable;

			screen.device.SetTexture(0, waterTexture.DXT);	
			screen.device.VertexFormat = WaterVertex.Format;
			// Clockwise culling keeps only the quad face whose winding matches the strip order in
			// DrawWaterGeometry.
			screen.device.RenderState.CullMode = Microsoft.DirectX.Direct3D.Cull.Clockwise;
			screen.device.RenderState.AlphaBlendEnable = true;
			screen.device.RenderState.Lighting = false;
			// With depth writes off, the translucent plane does not fill the depth buffer, so
			// geometry drawn after it is still depth-tested against what lies beneath.
			screen.device.RenderState.ZBufferWriteEnable = false;


			DrawWaterGeometry();

			// Turns blending off and lighting and depth writes back on; later draws expect this.
			screen.device.RenderState.AlphaBlendEnable = false;
			screen.device.RenderState.Lighting = true;
			screen.device.RenderState.ZBufferWriteEnable = true;
		
		}
		public void DrawWaterRefracted(ScreenLib.ScreenTexture renderTexture)
		{
			float dx = screen.device.Viewport.Width;
			float dy = screen.device.Viewport.Height;
			// Built as a row-vector chain: camera-space position is scaled by 0.5 in x and -0.5 in
			// y, sent through the current projection, then biased by half the third component in u
			// and v. After the projected divide this lands near screen coordinates in 0..1 with v
			// flipped, so each water pixel samples renderTexture near where it lies on screen.
			Microsoft.DirectX.Matrix TexCoordMatrix = Microsoft.DirectX.Matrix.Zero;
			Microsoft.DirectX.Matrix BiasMatrix = Microsoft.DirectX.Matrix.Identity;
			BiasMatrix.M31 = 0.50f; BiasMatrix.M32 = 0.50f;
			TexCoordMatrix.M11 = 0.5f;
			TexCoordMatrix.M12 = 0;
			TexCoordMatrix.M13 = 0;
			TexCoordMatrix.M21 = 0;
			TexCoordMatrix.M22 = -0.5f;
			TexCoordMatrix.M23 = 0;
			TexCoordMatrix.M31 = 0;
			TexCoordMatrix.M32 = 0;
			TexCoordMatrix.M33 = 1f;
			TexCoordMatrix.M41 = 0;
			TexCoordMatrix.M42 = 0;
			TexCoordMatrix.M43 = 0;
			TexCoordMatrix.M44 = 1;
			TexCoordMatrix *= screen.device.Transform.Projection;

			TexCoordMatrix = TexCoordMatrix*BiasMatrix;

			// Stage 1 takes camera-space position as its coordinates, transforms it by Texture1
			// and divides by the third component (Projected | Count3).
			screen.device.Transform.Texture1 = TexCoordMatrix;
			screen.device.TextureState[1].TextureTransform = Microsoft.DirectX.Direct3D.TextureTransform.Projected | Microsoft.DirectX.Direct3D.TextureTransform.Count3;
			screen.device.TextureState[1].TextureCoordinateIndex = (int)Microsoft.DirectX.Direct3D.TextureCoordinateIndex.CameraSpacePosition | 1;


			// Stage 0's bump matrix turns each bump-map texel's two offsets into a shift of stage
			// 1's coordinates. Update's rotation makes that shift turn over time.
			screen.device.TextureState[0].BumpEnvironmentMaterial00 = bumpMat.M11;
			screen.device.TextureState[0].BumpEnvironmentMaterial01 = bumpMat.M12;
			screen.device.TextureState[0].BumpEnvironmentMaterial10 = bumpMat.M21;
			screen.device.TextureState[0].BumpEnvironmentMaterial11 = bumpMat.M22; 

			// Scales the luminance the bump stage applies to the colour.
			screen.device.TextureState[0].BumpEnvironmentLuminanceScale = 0.4f;
			screen.device.TextureState[0].BumpEnvironmentLuminanceOffset = 0.00f;

			// Stage 0 does the bump lookup, stage 1 modulates the shifted renderTexture sample by
			// vertex colour, and alpha passes through as the vertex alpha.
			screen.device.TextureState[0].ColorOperation = Microsoft.DirectX.Direct3D.TextureOperation.BumpEnvironmentMapLuminance;
			screen.device.TextureState[0].ColorArgument1 = Microsoft.DirectX.Direct3D.TextureArgument.TextureColor;
			screen.device.TextureState[0].ColorArgument2 = Microsoft.DirectX.Direct3D.TextureArgument.Current;
			screen.device.TextureState[0].AlphaOperation = Microsoft.DirectX.Direct3D.TextureOperation.SelectArg2;
			screen.device.TextureState[0].AlphaArgument1 = Microsoft.DirectX.Direct3D.TextureArgument.TextureColor;
			screen.device.TextureState[1].ColorOperation = Microsoft.DirectX.Direct3D.TextureOperation.Modulate;
			screen.device.TextureState[1].ColorArgument1 = Microsoft.DirectX.Direct3D.TextureArgument.TextureColor;
			screen.device.TextureState[1].ColorArgument2 = Microsoft.DirectX.Direct3D.TextureArgument.Diffuse;
			screen.device.TextureState[1].AlphaOperation = Microsoft.DirectX.Direct3D.TextureOperation.SelectArg2;
			screen.device.TextureState[1].AlphaArgument1 = Microsoft.DirectX.Direct3D.TextureArgument.TextureColor;


			screen.SetTexture(0, bumpMap);
			screen.SetTexture(1, renderTexture);

			// Clamping stops shifted lookups near a screen edge from wrapping to the opposite edge
			// of renderTexture.
			screen.device.SamplerState[1].AddressU = Microsoft.DirectX.Direct3D.TextureAddress.Clamp;
			screen.device.SamplerState[1].AddressV = Microsoft.DirectX.Direct3D.TextureAddress.Clamp;


			screen.device.RenderState.AlphaBlendEnable = true;
			screen.device.RenderState.Lighting = false;
			screen.device.RenderState.ZBufferWriteEnable = false;


			DrawWaterGeometry();

			screen.device.RenderState.AlphaBlendEnable = false;
			screen.device.RenderState.Lighting = true;
			screen.device.RenderState.ZBufferWriteEnable = true;

			// Puts stage 0 back to plain texturing, disables stage 1 and its projected transform,
			// and restores wrap addressing on both samplers for later draws.
			screen.device.TextureState[0].ColorOperation = Microsoft.DirectX.Direct3D.TextureOperation.SelectArg2;
			screen.device.TextureState[0].ColorArgument1 = Microsoft.DirectX.Direct3D.TextureArgument.TextureColor;
			screen.device.TextureState[0].AlphaOperation = Microsoft.DirectX.Direct3D.TextureOperation.SelectArg2;
			screen.device.TextureState[0].AlphaArgument1 = Microsoft.DirectX.Direct3D.TextureArgument.TextureColor;
			screen.device.TextureState[1].ColorOperation = Microsoft.DirectX.Direct3D.TextureOperation.Disable;
			screen.device.TextureState[1].AlphaOperation = Microsoft.DirectX.Direct3D.TextureOperation.Disable;
			screen.device.TextureState[1].TextureTransform = Microsoft.DirectX.Direct3D.TextureTransform.Disable;
			screen.device.TextureState[1].TextureCoordinateIndex = 1;

			screen.device.SamplerState[0].AddressU = Microsoft.DirectX.Direct3D.TextureAddress.Wrap;
			screen.device.SamplerState[0].AddressV = Microsoft.DirectX.Direct3D.TextureAddress.Wrap;
			screen.device.SamplerState[1].AddressU = Microsoft.DirectX.Direct3D.TextureAddress.Wrap;
			screen.device.SamplerState[1].AddressV = Microsoft.DirectX.Direct3D.TextureAddress.Wrap;
		}
		/// <summary>
		/// One quad at sea level over the whole terrain, mid-grey with some alpha, the textures
		/// repeating once a leaf.
		/// </summary>
		private void DrawWaterGeometry()
		{
			// The quad spans the whole heightmap in world units.
			float w = refTM.Width*refTM.Spacing;
			float h = refTM.Height*refTM.Spacing;
			// Example: Width 256 with NodeIndexWidth 32 gives tu = 8, so the textures repeat 8
			// times across.
			float tu = refTM.Width/(float)refTM.NodeIndexWidth;
			float tv = refTM.Height/(float)refTM.NodeIndexHeight;
			// Alpha 160 of 255 gives the translucency that both draw methods blend with.
			int color = System.Drawing.Color.FromArgb(160, 128, 128, 128).ToArgb();

			WaterVertex[] quad = new WaterVertex[4];
			quad[0].v = new Vector3(0, seaLevel, 0);	quad[0].tu = 0;		quad[0].tv = 0;
			quad[1].v = new Vector3(w, seaLevel, 0);	quad[1].tu = tu;	quad[1].tv = 0;
			quad[2].v = new Vector3(0, seaLevel, h);	quad[2].tu = 0;		quad[2].tv = tv;
			quad[3].v = new Vector3(w, seaLevel, h);	quad[3].tu = tu;	quad[3].tv = tv;
			for(int i = 0; i < 4; i++)
				quad[i].color = color;

			// Resets the world transform so the quad's coordinates are taken as world positions.
			screen.LoadIdentity();
			// Four vertices in strip order make two triangles covering the rectangle.
			screen.device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleStrip, 2, quad);
		}

	}
}
