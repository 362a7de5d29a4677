/*
 * Holds a scene's fog, view-distance and sky-box settings, reads and writes them as an XML
 * element, and pushes them to the Direct3D device. The default constructor sets fixed values and
 * loads six sky textures from relative paths. The XML constructor reads only the child elements
 * that are present. The FogStart, FogEnd and FogColor setters reapply every render state at once.
 * After construction or loading, SetRenderStates must be called before any value reaches the
 * device.
 */
using System;
using System.Xml;
using System.Drawing;

using ScreenLib;
using MathLib;

namespace World
{
	/// <summary>
	/// Summary description for Atmosphere.
	/// </summary>
	public class Atmosphere
	{
		private bool		 drawSkyBox = true;
		public bool DrawSkyBox
		{
			get { return drawSkyBox; }
			set { drawSkyBox = value; }
		}
				
		protected float		fogStart;
		public float FogStart
		{
			get{ return fogStart;}
			set{fogStart = value; SetRenderStates();}
		}
		
		protected float		fogEnd;
		public float FogEnd
		{
			get{ return fogEnd;}
			set{fogEnd = value;	SetRenderStates();}
		}
		
		protected float		viewDistance;
		public float ViewDistance
		{
			get{ return viewDistance;}
			// Only the view distance is pushed here; the device's fog values are left as they are.
			set{viewDistance = value;screen.SetViewDistance(viewDistance);}
		}
		
		protected Color		fogColor;
		public Color FogColor
		{
			get{ return fogColor;}
			set{fogColor = value; SetRenderStates();}
		}
		
		/// <summary>
		/// Set by the default constructor or by a sky child element in Open; DrawSky and Save both
		/// use it.
		/// </summary>
		public SkyBox		skyBox;
		ScreenManager		screen;
		
		public Atmosphere(ScreenManager screenRef)
		{
			screen = screenRef;
			fogStart = 100.0f;
			fogEnd = 1000.0f;
			fogColor = Color.White;
			viewDistance = 1000.0f;
			skyBox = new SkyBox(screen, @"..\base\art\land\skytop.bmp",
				@"..\base\art\land\skywest.bmp",
				@"..\base\art\land\skynorth.bmp",
				@"..\base\art\land\skyeast.bmp",
				@"..\base\art\land\skysouth.bmp",
				@"..\base\art\land\skybottom.bmp");
		}
		
		/// <summary>
		/// Fields not named in the XML keep their default values: zero for the floats, Color.Empty
		/// for the fog color and true for drawSkyBox. Nothing reaches the device until
		/// SetRenderStates is called.
		/// </summary>
		public Atmosphere(ScreenManager screenRef, XmlNode node)
		{
			screen = screenRef;
			Open(node);
		}
		
		void Open(XmlNode node)
		{
			foreach(XmlNode n in node.ChildNodes)
			{
				// Names are compared after lowercasing, so "FogStart" and "fogstart" both match,
				// and a later duplicate element overwrites an earlier one.
				if(n.LocalName.ToLower() == "drawskybox")
					drawSkyBox = bool.Parse(n.InnerText);
					
				if(n.LocalName.ToLower() == "fogstart")
					fogStart = float.Parse(n.InnerText);
				if(n.LocalName.ToLower() == "fogend")
					fogEnd = float.Parse(n.InnerText);
				if(n.LocalName.ToLower() == "viewdistance")
					viewDistance = float.Parse(n.InnerText);
				if(n.LocalName.ToLower() == "fogcolor")
				{
					byte r,g,b,a;
					// A channel attribute that is missing stays 0. For example, a FogColor element
					// with only r="255" gives ARGB(0,255,0,0), which is fully transparent.
					r=g=b=a=0;
					
					foreach(XmlAttribute at in n.Attributes)
					{
						if(at.LocalName.ToLower() =="r")
							r = byte.Parse(at.InnerText);
						if(at.LocalName.ToLower() =="g")
							g = byte.Parse(at.InnerText);
						if(at.LocalName.ToLower() =="b")
							b = byte.Parse(at.InnerText);
						if(at.LocalName.ToLower() =="a")
							a = byte.Parse(at.InnerText);
					}
					
					fogColor = Color.FromArgb(a,r,g,b);
				}
				if(n.LocalName.ToLower() == "sky")
					skyBox = new SkyBox(screen, n);
			}
		}
		
		public void Save(XmlTextWriter tw)
		{
			tw.WriteStartElement("", "Atmosphere", "");
			
			//start the draw skybox element
			tw.WriteStartElement("", "DrawSkyBox", "");
			tw.WriteString(drawSkyBox.ToString());
			tw.WriteEndElement();
			//end draw skybox element
		
			//start the fog start element
			tw.WriteStartElement("", "FogStart", "");
			// Concatenating the float formats it with the current culture, which is the same
			// culture float.Parse in Open uses.
			tw.WriteString(""+fogStart);
			tw.WriteEndElement();
			//end fog start element
				
			//start the fog end element
			tw.WriteStartElement("", "FogEnd", "");
			tw.WriteString(""+fogEnd);
			tw.WriteEndElement();
			//end fog end element
			
			
			//start the view distance element
			tw.WriteStartElement("", "ViewDistance", "");
			tw.WriteString(""+viewDistance);
			tw.WriteEndElement();
			//end view distance element
						
							
			//start the fogcolor element
			tw.WriteStartElement("", "FogColor", "");
			
			tw.WriteAttributeString("", "r", "", ""+fogColor.R);
			tw.WriteAttributeString("", "g", "", ""+fogColor.G);
			tw.WriteAttributeString("", "b", "", ""+fogColor.B);
			tw.WriteAttributeString("", "a", "", ""+fogColor.A);
			
			tw.WriteEndElement();
			//end the fogcolor element
			
			//start the skybox element
			skyBox.SaveXML(tw);
			//end skybox element
			
			//end the atmosphere element
			tw.WriteEndElement();
		}
		
		public void DrawSky(Camera3D cam)
		{
			if(drawSkyBox)
				skyBox.Draw(cam);
		}
		
		/// <summary>
		/// Neither constructor touches render states, so this call is needed once the device
		/// exists. It sets fog color and range but not whether fog is enabled.
		/// </summary>
		public void SetRenderStates()
		{
			screen.device.RenderState.FogColor = fogColor;
			screen.device.RenderState.FogStart = fogStart;
			screen.device.RenderState.FogEnd = fogEnd;
		
		    screen.SetViewDistance(viewDistance);
		}
		
	}
}
