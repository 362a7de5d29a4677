/*
 * Base class for scene objects. Each holds an EntityType, a script name, a location, an Euler
 * rotation, a height offset and a mesh named in the type's INI file. An entity is built either
 * from an EntityType with an explicit pose or from an XML entity element, and it can be saved as
 * XML or as lines of text. Every transform here applies the rotation before the translation, so
 * picking, visibility tests and drawing agree on where the mesh sits. Subclasses hook in through
 * the virtual Init overloads and PostInit, which both construction paths call last.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using ScreenLib;
using MathLib;
using FileLib;
using DebugLib;

namespace World
{
	/// <summary>
	/// Summary description for Entity.
	/// </summary>
	public abstract class Entity
	{
		/// <summary>
		/// Stored and saved, but no transform here adds it to the location.
		/// </summary>
		public float			heightOffset = 0;
		public bool				Selected = false;
		protected ScreenManager	screenRef;
		protected EntityType	type;
		public EntityType Type
		{
			get{ return type;}
			set{ type = value;}
		}
		
		protected string		scriptName;
		public string ScriptName
		{
			get{ return scriptName;}
			set{ scriptName = value;}
		}
		
		/// <summary>
		/// Vector3 is a struct, so the property returns a copy; single components can be set only
		/// through this field.
		/// </summary>
		public Vector3			location;
		public Vector3 Location
		{
			get{ return location;}
			set{ location = value;}
		}
		
		/// <summary>
		/// X is pitch, Y is yaw and Z is roll, in radians, matching the argument order given to
		/// RotationYawPitchRoll.
		/// </summary>
		public Vector3			rotation;
		public Vector3 Rotation
		{
			get{ return rotation;}
			set{ rotation = value;}
		}
		
		public float HeightOffset
		{
			get{ return heightOffset;}
			set{ heightOffset = value;}
		}
		
		protected S3DMesh		mesh = null;
		public S3DMesh EntMesh
		{
			get{	return mesh;}
			set{	mesh = value;}
		}

		public Entity()
		{
				
		}
		
		/// <summary>
		/// This calls the virtual Init from a constructor, so a subclass's override runs before the
		/// subclass's own constructor body.
		/// </summary>
		public Entity(ScreenManager	screen, XmlNode n, EntityTypeList typeList)
		{
			Init(screen, n, typeList);
		}
				
		public Entity(ScreenManager screen, EntityType entType)
		{
			Init(screen, entType, new Vector3(0,0,0), new Vector3(0,0,0));
		}
				
		public Entity(ScreenManager screen, EntityType entType, Vector3 l, Vector3 r)
		{
			Init(screen, entType, l, r);
		}
		
		public virtual bool Init(ScreenManager screen, EntityType t)
		{
			return Init(screen, t, new Vector3(0,0,0), new Vector3(0,0,0));
		}
		
		public virtual bool Init(ScreenManager screen, XmlNode n, EntityTypeList typeList)
		{
			screenRef = screen;
			ReadFromXMLNode(n, typeList);
		
			PostInit();
			
			return true;
		}
		
		protected virtual bool Init(ScreenManager screen, EntityType entType, Vector3 l, Vector3 r)
		{
			screenRef = screen;
			type = entType;
			scriptName = "";
			
			location.X = l.X;
			location.Y = l.Y;
			location.Z = l.Z;
			
			rotation.X = r.X;
			rotation.Y = r.Y;
			rotation.Z = r.Z;
			
			//load the geometry file
			string fileType = Path.GetExtension(type.FullPath);
			
			if(fileType.ToLower() == "ini")
			{
			}
			else if(fileType.ToLower() == "xml")
			{
			}
			
			//load the mesh file
			try
			{
				// The mesh path comes from the object key in the type file's graphics section. Any
				// exception leaves mesh null, and the methods below then draw nothing and report
				// not visible or no hit.
				mesh = new S3DMesh(screenRef, INI.ReadString(type.FullPath, "graphics", "object"));
			}
			catch
			{
				System.Diagnostics.Debug.WriteLine("No graphics file set on object "+type.Name);
				mesh = null;
			}
			    
			
			PostInit();
			
			return true;
		}
		
		protected virtual bool PostInit()
		{
			return true;
		}
		
		public virtual void ReadXMLType(XmlNode node)
		{
			
		}
		
		/// <summary>
		/// Ray test in world space: builds the same rotate-then-translate matrix used for drawing
		/// and lets the mesh test the ray against it.
		/// </summary>
		public virtual bool PhotonCollision(Vector3 origin, Vector3 direction)
		{
			if(mesh == null) return false;

			Matrix world = new Matrix();
			Matrix trans = new Matrix();
			Matrix rot = new Matrix();
			trans.Translate(location);
			rot.RotateYawPitchRoll(rotation.Y,rotation.X, rotation.Z);
			
			world = rot*trans;
			
			if(mesh.PhotonCollision(world, origin, direction)) return true;
			
			return false;
		}
		
		/// <summary>
		/// Writes type, typepath, scriptname, location and rotation. ReadFromXMLNode reads back all
		/// of these except type, which it derives again from typepath.
		/// </summary>
		public virtual void WriteToXMLFile(XmlTextWriter tw)
		{
			tw.WriteStartElement("", "entity", "");
			
			//start of type element
			tw.WriteStartElement("", "type", "");
			tw.WriteString(Type.Type);
			tw.WriteEndElement();
			//end of type element
			
			//start of typepath element
			tw.WriteStartElement("", "typepath", "");
			tw.WriteString(type.RelativePath);
			tw.WriteEndElement();
			//end of typepath element
			
			//start of scriptname element
			tw.WriteStartElement("", "scriptname", "");
			tw.WriteString(scriptName);
			tw.WriteEndElement();
			//end of scriptname element
			
			//start of location element
			tw.WriteStartElement("", "location", "");
			tw.WriteAttributeString("", "x", "", ""+Location.X);
			tw.WriteAttributeString("", "y", "", ""+Location.Y);
			tw.WriteAttributeString("", "z", "", ""+Location.Z);
			// The height offset is written as a fourth attribute of location, which is where
			// ReadFromXMLNode looks for it.
			tw.WriteAttributeString("", "heightoffset", "", ""+HeightOffset);
			tw.WriteEndElement();
			//end of location element
		
			//start of rotation element
			tw.WriteStartElement("", "rotation", "");
			tw.WriteAttributeString("", "x", "", ""+rotation.X);
			tw.WriteAttributeString("", "y", "", ""+rotation.Y);
			tw.WriteAttributeString("", "z", "", ""+rotation.Z);
			tw.WriteEndElement();
			//end of rotation element
		
			tw.WriteEndElement();
		}
		
		/// <summary>
		/// Elements that are missing leave their fields unchanged. The mesh lookup after the loop
		/// reads type.FullPath, so a typepath element must be present. This path gets the mesh from
		/// the screen's MM without a try, so a failure there reaches the caller.
		/// </summary>
		public virtual void ReadFromXMLNode(XmlNode n, EntityTypeList typeList)
		{
			//create a node iterator, so we can just flow through the
			// entity node, and process each child node appropriately
			foreach(XmlNode child in n.ChildNodes)
			{
				if(child.LocalName == "typepath")
				{
					// GetEntityType adds unknown paths to the list, so loading a world registers
					// every type that it names.
					type = typeList.GetEntityType(child.InnerText);
				}
				
				if(child.LocalName == "scriptname")
				{
					scriptName = child.InnerText;
				}
				
				if(child.LocalName == "location")
				{
					//process the location variables
					foreach(XmlAttribute at in child.Attributes)
					{
						if(at.LocalName == "x")
							location.X = float.Parse(at.InnerText);
						if(at.LocalName == "y")
							location.Y = float.Parse(at.InnerText);
						if(at.LocalName == "z")
							location.Z = float.Parse(at.InnerText);
						if(at.LocalName == "heightoffset")
							heightOffset = float.Parse(at.InnerText);
					}
				}
				
				if(child.LocalName == "rotation")
				{
					//process the rotation variables
					foreach(XmlAttribute at in child.Attributes)
					{
						if(at.LocalName == "x")
							rotation.X = float.Parse(at.InnerText);
						if(at.LocalName == "y")
							rotation.Y = float.Parse(at.InnerText);
						if(at.LocalName == "z")
							rotation.Z = float.Parse(at.InnerText);
					}
				}
			}
			
			//now read the graphics section of the type to find the mesh
			
			mesh = screenRef.MM.FromS3DMeshFile(INI.ReadString(type.FullPath, "graphics", "object"));
		}
		
		/// <summary>
		/// Text form: type, script name, location, rotation and height offset, each on its own line
		/// and closed by an [end] line. Vector components are separated by spaces.
		/// </summary>
		public virtual void WriteToTextFile(TextWriter tw)
		{
			//write section
			tw.WriteLine(type.Type);
			
			tw.WriteLine(scriptName);
			
			tw.WriteLine(""+location.X + " " + Location.Y + " " + Location.Z);
			tw.WriteLine(""+rotation.X + " " + rotation.Y + " " + rotation.Z);
			
			tw.WriteLine(heightOffset);
			
			tw.WriteLine("[end]");
		}
		
		/// <summary>
		/// Rebuilds the world matrix from rotation and location and passes it to the mesh's
		/// AccurateVisibleCheck; Visible below does the same with mesh.Visible. A null mesh counts
		/// as not visible.
		/// </summary>
		public virtual bool PerfectlyVisible(MathLib.Frustrum f)
		{
			if(mesh == null) return false;
				
			Quaternion q = Quaternion.RotationYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
			
			Matrix m = Matrix.Identity;
			m.RotateQuaternion(q);
			
			Matrix matrix = Matrix.Multiply(m, Matrix.Translation(location));
			
			return mesh.AccurateVisibleCheck(matrix,f);
		}
		
		public virtual bool Visible(MathLib.Frustrum f)
		{
			if(mesh == null) return false;

			Quaternion q = Quaternion.RotationYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
			
			Matrix m = Matrix.Identity;
			m.RotateQuaternion(q);
			
			Matrix matrix = Matrix.Multiply(m, Matrix.Translation(location));
			
			return mesh.Visible(matrix,f);
		}

		/// <summary>
		/// Sets the yaw outright rather than adding to it.
		/// </summary>
		public void RotateYaw(float a)
		{
			rotation.Y = a;
		}

		public virtual void DrawBasic()
		{
			Quaternion q = Quaternion.RotationYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
			
			Matrix m = Matrix.Identity;
			m.RotateQuaternion(q);

			// Push and Pop bracket the entity's world matrix, so the caller's transform is
			// restored even when there is no mesh.
			screenRef.Push();
			screenRef.LoadMatrix(Matrix.Multiply(m, Matrix.Translation(location)));
	
			if(mesh != null)
				mesh.Draw(false, false);
			
			screenRef.Pop();

		}

		public virtual void Draw(Camera3D cam)
		{
			Quaternion q = Quaternion.RotationYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
			
			Matrix m = Matrix.Identity;
			m.RotateQuaternion(q);

			screenRef.Push();
			screenRef.LoadMatrix(Matrix.Multiply(m, Matrix.Translation(location)));
			
			// The else pairs with if(Selected), so a null mesh draws nothing and any other mesh is
			// drawn with the selection flag.
			if(mesh != null)
			if(Selected)
				mesh.Draw(true);
			else
				mesh.Draw(false);
			
			screenRef.Pop();

		}
	}
}
