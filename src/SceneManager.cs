/*
 * Keeps the list of placed entities and a selected subset, and places, edits, drops onto the
 * terrain, draws, saves and loads them using the WorldManager. SelectEnt's frustum test fills the
 * selection that the move, rotate, raise and delete methods act on. Scatter places entities at Y =
 * 0, and ApplyGravity sets each entity's height to the terrain height plus its own offset and
 * clears its pitch and roll. SaveObjects writes a root element holding a count element and one
 * child per entity. LoadObjects reads that layout and adds the loaded entities to the existing
 * list.
 */
using System;
using System.Collections;
using System.Xml;
using Microsoft.DirectX;
using MathLib;
using ScreenLib;


namespace World
{
	public class SceneManager
	{


		//Entitity Lists
		private System.Random rand;
		private ArrayList entList=new ArrayList();

		/// <summary>
		/// A subset of entList, rebuilt by SelectEnt and emptied by DeleteSelectedEnts.
		/// </summary>
		private ArrayList selectedEnts=new ArrayList();

		private ScreenManager screen;
		private WorldManager WM;

		// plant density per node
		private float plantDensity = 8;
		// number of plants to generate per plantnode
		private float plantNodeSize = 4;

		[System.ComponentModel.CategoryAttribute("Vegetation")]
		public float PlantsPerNode
		{
			get { return plantDensity; }
			set { plantDensity = value; }
		}
		[System.ComponentModel.CategoryAttribute("Vegetation")]
		public float PlantNodeSize
		{
			get { return plantNodeSize; }
			set { plantNodeSize = value; }
		}
		[System.ComponentModel.CategoryAttribute("Vegetation")]
		public float MaxPlants
		{
			// Example: a 256 × 256 map with node size 4 and 8 per node gives 64 · 64 · 8 = 32768.
			get { return ((WM.Width / plantNodeSize)*(WM.Height/plantNodeSize)*plantDensity); }
		}

		[System.ComponentModel.CategoryAttribute("Ents")]
		public System.Collections.ArrayList EntList
		{
			get{ return entList;}
			set{entList = value;}
		}
		public SceneManager(WorldManager wm)
		{
			WM = wm;
			screen = WM.ScreenRef;
			rand = new Random();
		}
		public bool PhotonCollision(Vector3 origin, Vector3 direction)
		{
			// Returns at the first entity hit; with an empty list the answer is false.
			foreach(Entity p in entList)
			{
				if(p.PhotonCollision(origin,direction))
				{
					return true;
				}
			}
			return false;
		}
		public void SelectEnt(MathLib.Frustrum f)
		{
			// Rebuilds the selection and keeps every entity's Selected flag in step with it.
			selectedEnts.Clear();
			foreach(Entity e in entList)
			{
				if(e.PerfectlyVisible(f))
				{
					e.Selected=true;
					selectedEnts.Add(e);
				}
				else
					e.Selected = false;
			}
		}
		public void AddEnt(EntityType t,Vector3 l)
		{
			// Gives a random yaw between 0 and 2π and no pitch or roll.
			AddEnt(t,l,new Vector3(0,(float)(rand.NextDouble()*2*Math.PI),0));
		}
		public void AddEnt(EntityType t, Vector3 l, Vector3 r)
		{
			Entity newEnt = EntFactory.MakeEnt(screen,t);
			newEnt.Location = l;
			newEnt.Rotation = r;
			EntList.Add(newEnt);
		}
		
		public void DeleteSelectedEnts()
		{
			foreach(Entity e in selectedEnts)
			{
				entList.Remove(e);
			}
			selectedEnts.Clear();
		}
		public void DeleteEntsOfType(EntityType et)
		{
			// use temp
			ArrayList tempArr = new ArrayList();
			foreach(Entity e in entList)
			{
				if(e.Type==et)
					tempArr.Add(e);
			}
			foreach(Entity e in tempArr)
			{
				entList.Remove(e);
			}
			tempArr.Clear();
		}
		public void MoveSelectedEnts(int screenx, int screeny)
		{

			Vector3 hitPoint;

			// Moves only when the screen point hits the terrain.
			if(WM.IntersectTerrain(screenx,screeny,3000,out hitPoint))
			{
				MoveSelectedEnts(hitPoint);
			}
		}
		public void MoveSelectedEnts(Vector3 hitPoint)
		{
			if(selectedEnts.Count==0)
				return;
			// With one entity the centroid below equals the hit point, so the displacement is zero
			// and the move stands.
			if(selectedEnts.Count == 1)
			{
				Entity e = (Entity)selectedEnts[0];
				e.Location = hitPoint;
			}

			Vector3 centroid = new Vector3(0,0,0);
			foreach(Entity e in selectedEnts)
			{
					centroid+=e.Location;
			}
			// Example: entities at x=0 and x=10 have centroid 5. A hit at 20 moves both by 15,
			// keeping their spacing.
			centroid*=(1.0f/this.selectedEnts.Count);//compute centroid
			Vector3 displacement = hitPoint - centroid; // move the centroid to the 
			foreach(Entity e in selectedEnts)
			{
					e.Location+= displacement;
			}
		}

		public void RotateSelectedEnts(float yaw, float pitch, float roll)
		{

			Vector3 centroid = new Vector3(0,0,0);
			foreach(Entity e in selectedEnts)
			{
				centroid+=e.Location;
				// RotateYaw receives the new absolute yaw, the current yaw plus the change.
				e.RotateYaw(e.Rotation.Y+yaw);
			}
			centroid*=(1.0f/this.selectedEnts.Count);//compute centroid
			// Each entity orbits the centroid by the same yaw. With nothing selected, this loop
			// does no work.
			foreach(Entity e in selectedEnts)
			{
				Vector3 offset = e.Location-centroid;
				offset.TransformCoordinate(Matrix.RotationY(yaw));
				e.Location = centroid + offset;

			}
		}
		public void RaiseLowerSelectedEnts(float amount)
		{
			foreach(Entity e in selectedEnts)
			{
				// The offset takes effect on the next ApplyGravity, which adds it to the terrain
				// height.
				e.heightOffset+= amount;
			}
		}
		public void Scatter(EntityType t,int amount)
		{
			System.Random r = new Random();
			float x,y;
			for(int i=0;i<amount;i++)
			{
				// Positions are uniform over the map's world extent. Only points whose smoothed
				// normal has Y above 0.8, slopes under about 37°, get an entity.
				x = (float)r.NextDouble()*WM.Width*WM.Spacing;
				y = (float)r.NextDouble()*WM.Height*WM.Spacing;
				// no way to tell if land is muddy through perlin map, smooth normals better
				if(WM.GetSmoothedNormal(x,y,200).Y>0.8f)
				{
					// Also inits height to land contour, there's an applygravity func too
					AddEnt(t,new Vector3(x,0,y),
						new Vector3(0,(float)(r.NextDouble()*2*Math.PI),0
						));
				}
			}
		}
		public void ApplyGravity(float frametime)
		{
			Vector3 v = new Vector3();
			float height;
			foreach(Entity e in entList)
			{
				// Drops each entity onto the terrain and keeps it upright by zeroing its X and Z
				// rotation.
				height = WM.GetTerrainHeight(e.Location.X,e.Location.Z,out v);
				e.location.Y = height + e.HeightOffset;
				e.rotation.X = 0;
				e.rotation.Z = 0;
			}

		}
		public void DrawShadowEnts()
		{
			foreach(Entity e in EntList)
			{
				e.DrawBasic();
			}
		}
		/// <summary>
		/// Draws all the Entities in EntList
		/// </summary>
		/// <param name="cam">The camera that performs the drawing</param>
		public void DrawEnts(Camera3D cam)
		{
			// One white directional light pointing straight down, with full ambient, lights every
			// entity drawn below.
			screen.device.Lights[0].Enabled = true;
			screen.device.Lights[0].Diffuse = System.Drawing.Color.White;
			screen.device.Lights[0].Type = Microsoft.DirectX.Direct3D.LightType.Directional;
			screen.device.Lights[0].Direction = new Vector3(0.0f,-1.0f,0.0f);
			screen.device.Lights[0].Update();
			screen.device.RenderState.Ambient = System.Drawing.Color.FromArgb(255,255,255);
			Microsoft.DirectX.Direct3D.Material myMat = new Microsoft.DirectX.Direct3D.Material();
			myMat.Ambient = System.Drawing.Color.FromArgb(32,32,32);
			myMat.Diffuse = System.Drawing.Color.White;
			screen.device.Material = myMat;
			screen.device.RenderState.Lighting = true;
			//Renders all the Entities
			foreach(Entity e in EntList)
			{
				if(e.Visible(screen.frustrum))
					e.Draw(cam);
			}


		}
		public void SaveObjects(string objectfile)
		{


			// A null encoding lets the writer use UTF-8.
			XmlTextWriter tw = new XmlTextWriter(objectfile,null);
			tw.Formatting = Formatting.Indented;
			tw.Indentation = 4;
			tw.Namespaces = false;

			tw.WriteStartDocument();
			tw.WriteStartElement("","root","");
			tw.WriteStartElement("","count","");
			tw.WriteString("hay guys what's up?");
			tw.WriteEndElement();
			foreach(Entity e in entList)
			{
				e.WriteToXMLFile(tw);
			}
			tw.WriteEndElement();
			tw.WriteEndDocument();
			tw.Close();
		}
		public void LoadObjects(string objectfile, EntityTypeList typeList)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, external references in the file are not fetched.
			doc.XmlResolver = null;
			doc.Load(objectfile);
			// Reads the first root element; only its children named entity become entities, and
			// the count element is skipped.
			XmlNode count = doc.GetElementsByTagName("root").Item(0);
			Entity temp;
			foreach(XmlNode child in count.ChildNodes)
			{
				if(child.LocalName == "entity")
				{
					temp = EntFactory.MakeEnt(screen,child,typeList);
					EntList.Add(temp);
				}
			}
		}
	}
}
