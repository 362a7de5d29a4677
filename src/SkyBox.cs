/*
 * Keeps six sky textures, one per face of a cube, and draws them as a box centred on the camera.
 * Textures are reserved by name through screenRef.TM.ReserveSpace. They come from six strings,
 * from the children of an XML node, or one at a time through the direction properties. textureName
 * keeps the names so SaveXML can write them back. The texture array, the name array and the static
 * faces table are all indexed by Direction, so that order ties each texture to its quad.
 */
using System;
using System.Xml;
using System.Drawing.Imaging;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.PrivateImplementationDetails;
using ScreenLib;

namespace World
{
    public class SkyBox
    {
        private ScreenManager screenRef;

        /// <summary>
        /// Both arrays hold six slots indexed by (int)Direction.
        /// </summary>
        private ScreenTexture[] textureList = new ScreenTexture[6];
        private String[] textureName = new string[6];

        /// <summary>
        /// These values are array indices into textureList, textureName and faces. Renumbering them
        /// moves textures onto different quads.
        /// </summary>
        private enum Direction { North = 0, East = 1, South = 2, West = 3, Up = 4, Down = 5 };
        
        public string NorthImage   { 
            get { return textureName[(int)Direction.North]; }
            set 
            {
                // If ReserveSpace returns null, neither the texture nor the name changes, so the
                // face keeps its previous image. The other five direction setters follow the same
                // rule.
                ScreenTexture t = screenRef.TM.ReserveSpace(value);
                if (t != null)
                {
                    textureList[(int)Direction.North] = t;
                    textureName[(int)Direction.North] = value;
                }
            } 
        }
        public string EastImage    
        {
            get { return textureName[(int)Direction.East]; }
            set
            {
                ScreenTexture t = screenRef.TM.ReserveSpace(value);
                if (t != null)
                {
                    textureList[(int)Direction.East] = t;
                    textureName[(int)Direction.East] = value;
                }
            }
        }
        public string SouthImage    
        {
            get { return textureName[(int)Direction.South]; }
            set
            {
                ScreenTexture t = screenRef.TM.ReserveSpace(value);
                if (t != null)
                {
                    textureList[(int)Direction.South] = t;
                    textureName[(int)Direction.South] = value;
                }
            }
        }
        public string WestImage    
        {
            get { return textureName[(int)Direction.West]; }
            set
            {
                ScreenTexture t = screenRef.TM.ReserveSpace(value);
                if (t != null)
                {
                    textureList[(int)Direction.West] = t;
                    textureName[(int)Direction.West] = value;
                }
            }
        }
        public string UpImage      
        {
            get { return textureName[(int)Direction.Up]; }
            set
            {
                ScreenTexture t = screenRef.TM.ReserveSpace(value);
                if (t != null)
                {
                    textureList[(int)Direction.Up] = t;
                    textureName[(int)Direction.Up] = value;
                }
            }
        }
        public string DownImage    
        {
            get { return textureName[(int)Direction.Down]; }
            set
            {
                ScreenTexture t = screenRef.TM.ReserveSpace(value);
                if (t != null)
                {
                    textureList[(int)Direction.Down] = t;
                    textureName[(int)Direction.Down] = value;
                }
            }
        }

        /// <summary>
        /// Parameters run top, west, north, east, south, bottom, which is not Direction order: _t
        /// goes to Up and _b to Down. Unlike the setters, this stores each name even when
        /// ReserveSpace returns null.
        /// </summary>
        public SkyBox(ScreenManager _screen, string _t, string _w, string _n, string _e, string _s, string _b)
        {
            screenRef = _screen;

            textureList[(int)Direction.North] = screenRef.TM.ReserveSpace(_n);
            textureList[(int)Direction.East]  = screenRef.TM.ReserveSpace(_e);
            textureList[(int)Direction.South] = screenRef.TM.ReserveSpace(_s);
            textureList[(int)Direction.West]  = screenRef.TM.ReserveSpace(_w);
            textureList[(int)Direction.Up]  = screenRef.TM.ReserveSpace(_t);
            textureList[(int)Direction.Down]  = screenRef.TM.ReserveSpace(_b);

            textureName[(int)Direction.North] = _n;
            textureName[(int)Direction.East]  = _e;
            textureName[(int)Direction.South] = _s;
            textureName[(int)Direction.West]  = _w;
            textureName[(int)Direction.Up]     = _t;
            textureName[(int)Direction.Down]  = _b;
        }

        /// <summary>
        /// Child names are compared after ToLower, so "North" written by SaveXML reads back as
        /// north. Unknown children are ignored. A repeated direction keeps its last value. A
        /// missing direction leaves a null texture and a null name.
        /// </summary>
        public SkyBox(ScreenManager _screen, XmlNode node)
        {
            screenRef = _screen;

            foreach (XmlNode n in node.ChildNodes)
            {
                if (n.LocalName.ToLower() == "north")
                {
                    textureName[(int)Direction.North] = n.InnerText;
                    textureList[(int)Direction.North] = screenRef.TM.ReserveSpace(n.InnerText);
                }
                if (n.LocalName.ToLower() == "east")
                {
                    textureName[(int)Direction.East] = n.InnerText;
                    textureList[(int)Direction.East] = screenRef.TM.ReserveSpace(n.InnerText);
                }
                if (n.LocalName.ToLower() == "south")
                {
                    textureName[(int)Direction.South] = n.InnerText;
                    textureList[(int)Direction.South] = screenRef.TM.ReserveSpace(n.InnerText);
                }
                if (n.LocalName.ToLower() == "west")
                {
                    textureName[(int)Direction.West] = n.InnerText;
                    textureList[(int)Direction.West] = screenRef.TM.ReserveSpace(n.InnerText);
                }
                if (n.LocalName.ToLower() == "up")
                {
                    textureName[(int)Direction.Up] = n.InnerText;
                    textureList[(int)Direction.Up] = screenRef.TM.ReserveSpace(n.InnerText);
                }
                if (n.LocalName.ToLower() == "down")
                {
                    textureName[(int)Direction.Down] = n.InnerText;
                    textureList[(int)Direction.Down] = screenRef.TM.ReserveSpace(n.InnerText);
                }
            }
        }

        /// <summary>
        /// Writes a Sky element with six children, always in Direction order, holding the stored
        /// names.
        /// </summary>
        public void SaveXML(XmlTextWriter tw)
        {
            tw.WriteStartElement("", "Sky", "");
            tw.WriteStartElement("", "North", "");
            tw.WriteString(textureName[(int)Direction.North]);
            tw.WriteEndElement();

            tw.WriteStartElement("", "East", "");
            tw.WriteString(textureName[(int)Direction.East]);
            tw.WriteEndElement();

            tw.WriteStartElement("", "South", "");
            tw.WriteString(textureName[(int)Direction.South]);
            tw.WriteEndElement();

            tw.WriteStartElement("", "West", "");
            tw.WriteString(textureName[(int)Direction.West]);
            tw.WriteEndElement();

            tw.WriteStartElement("", "Up", "");
            tw.WriteString(textureName[(int)Direction.Up]);
            tw.WriteEndElement();

            tw.WriteStartElement("", "Down", "");
            tw.WriteString(textureName[(int)Direction.Down]);
            tw.WriteEndElement();

            tw.WriteEndElement();
        }

        /// <summary>
        /// Quads of a box about the origin, in Direction order, facing inwards.
        /// </summary>
        private static readonly SkyVertex[][] faces = {
            Face(new Vector3(0, 0, 1), new Vector3(1, 0, 0), new Vector3(0, 1, 0)),
            Face(new Vector3(1, 0, 0), new Vector3(0, 0, -1), new Vector3(0, 1, 0)),
            Face(new Vector3(0, 0, -1), new Vector3(-1, 0, 0), new Vector3(0, 1, 0)),
            Face(new Vector3(-1, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 1, 0)),
            Face(new Vector3(0, 1, 0), new Vector3(-1, 0, 0), new Vector3(0, 0, 1)),
            Face(new Vector3(0, -1, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1)) };

        /// <summary>
        /// Returns four vertices in triangle-strip order: top-left, top-right, bottom-left,
        /// bottom-right, with texture coordinates from (0,0) to (1,1). Scaling by 10 gives a box
        /// spanning -10 to 10 on each axis. For the north face, with centre (0,0,1), right (1,0,0)
        /// and up (0,1,0), the first vertex is (-1,1,1)*10 = (-10,10,10) with uv (0,0).
        /// </summary>
        private static SkyVertex[] Face(Vector3 centre, Vector3 right, Vector3 up)
        {
            float size = 10.0f;
            return new SkyVertex[] {
                new SkyVertex((centre - right + up) * size, 0, 0),
                new SkyVertex((centre + right + up) * size, 1, 0),
                new SkyVertex((centre - right - up) * size, 0, 1),
                new SkyVertex((centre + right - up) * size, 1, 1) };
        }

        /// <summary>
        /// Draws the faces centred on the camera without writing depth, so the scene drawn after
        /// covers them.
        /// </summary>
        public void Draw(Camera3D cam)
        {
            screenRef.device.RenderState.ZBufferWriteEnable = false;
            screenRef.device.VertexFormat = SkyVertex.Format;
            screenRef.Push();
            // A translation by the camera position keeps the camera at the box centre, so the sky
            // never gets nearer as the camera moves.
            screenRef.LoadMatrix(Matrix.Translation(cam.Position));

            for (int i = 0; i < 6; i++)
            {
                screenRef.SetTexture(0, textureList[i]);
                // Two primitives turn the four strip vertices of a face into two triangles.
                screenRef.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, 2, faces[i]);
            }

            screenRef.Pop();
            // Depth writes are switched back on so later geometry occludes correctly.
            screenRef.device.RenderState.ZBufferWriteEnable = true;
        }
    }
}
