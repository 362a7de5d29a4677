/*
 * Keeps a table of EntityType objects keyed by the path string each was built from. The table is
 * filled from a binary file, by explicit adds, or lazily on lookup. Both importers read the same
 * header: a file-type integer that must equal a fixed constant, a count of name records and a
 * count of entity records, followed by fixed 128-byte name records. ImportListFromMOB stops after
 * the names. ImportMOB goes on to read each entity record and place it in the world manager's
 * scene, finding its type by index into the names just read. FillTreeView groups the table's
 * entries into a tree by type and then by name.
 */
using System;
using System.IO;
using System.Collections;

using Microsoft.DirectX;

using MOBLoader;
using FileLib;
using ScreenLib;

namespace World
{
	/// <summary>
	/// Summary description for EntityTypeList.
	/// </summary>
	public class EntityTypeList
	{
		/// <summary>
		/// Hashtable.Add throws on a duplicate key, so a file that repeats a name, or a second
		/// import of the same file, stops partway; the finally still closes the stream.
		/// </summary>
		public Hashtable typeList = new Hashtable(); 
	
		public EntityTypeList()
		{
		}
		
		public void ImportListFromMOB(string filename)
		{
			FileStream file = File.OpenRead(filename);
			try
			{
				int fileType = (int)FileSerializer.ReadStruct(file, typeof(int));
				if(fileType != 1329869901)
					throw new FileLoadException("Bad file type: " + filename);
				
				int totalRegisteredObjects = (int)FileSerializer.ReadStruct(file, typeof(int));
				int totalEntObjects = (int)FileSerializer.ReadStruct(file, typeof(int));
			
				byte[] str = new byte[128];
				string tempStr = "";
				bool invalid = false;
			
				for(int i = 0; i < totalRegisteredObjects; i++)
				{
					// Each name fills a fixed 128-byte slot, so the stream advances 128 bytes
					// whatever the name's length.
					file.Read(str, 0, 128);
					tempStr = "";
					for(int k = 0; k < 128; k++)
					{
						// A zero byte ends the name. Bytes found in Path.InvalidPathChars are
						// dropped without ending it, and each remaining byte becomes one char; for
						// example, 'a', '|', 'b', 0 gives "ab".
						if(str[k] == '\0')
						{
							break;
						}
					
						invalid = false;
						foreach(char test in Path.InvalidPathChars)
							if(str[k] == test) invalid = true;
					
						if(!invalid)
							tempStr += (char)str[k];
					}

					typeList.Add(tempStr, new EntityType(tempStr));
				}
			}
			finally
			{
				file.Close();
			}
		}
		
		public EntityType AddType(string filename)
		{
			EntityType e = new EntityType(filename);
			
			typeList.Add(filename, e);
			
			return e;
		}
		
		/// <summary>
		/// This lookup never returns null. An unknown path is added as a new EntityType, and later
		/// lookups of the same string return that same object.
		/// </summary>
		public EntityType GetEntityType(string filename)
		{
			EntityType t = (EntityType)typeList[filename];
			
			if(t == null)
				return AddType(filename);
			
			return t;
		}
		
		public void ImportMOB(string filename, WorldManager wm, ScreenManager screen)
		{
			FileStream file = File.OpenRead(filename);
			try
			{
				int fileType = (int)FileSerializer.ReadStruct(file, typeof(int));
				if(fileType != 1329869901)
					throw new FileLoadException("Bad file type: " + filename);
				
				int totalRegisteredObjects = (int)FileSerializer.ReadStruct(file, typeof(int));
				int totalEntObjects = (int)FileSerializer.ReadStruct(file, typeof(int));
			
				// The types are held in file order so that each entity record's Type field can
				// index them.
				ArrayList types = new ArrayList();
			
				byte[] str = new byte[128];
				string tempStr = "";
				bool invalid = false;
			
				for(int i = 0; i < totalRegisteredObjects; i++)
				{
					file.Read(str, 0, 128);
					tempStr = "";
					for(int k = 0; k < 128; k++)
					{
						if(str[k] == '\0')
						{
							break;
						}
					
						invalid = false;
						foreach(char test in Path.InvalidPathChars)
							if(str[k] == test) invalid = true;
					
						if(!invalid)
							tempStr += (char)str[k];
					}
				
					EntityType t = new EntityType(tempStr);
				
					typeList.Add(tempStr, t);
				
					types.Add(t);
				}
			
				FileEntObject e = new FileEntObject();
			
				for(int i = 0; i < totalEntObjects; i++)
				{
					e = (FileEntObject)FileSerializer.ReadStruct(file, typeof(FileEntObject));
					// x and y are fractions scaled by map size times spacing, and y is flipped:
					// e.y = 1 lands at Z = 0, and e.y = 0 lands at Z = Height*Spacing. Height is
					// always 0. Yaw is stored in degrees and converted to radians about Y, so 90
					// becomes about 1.571.
					wm.Scene.AddEnt( (EntityType)types[(int)e.Type],
						new Vector3(e.x*wm.Width*wm.Spacing,  0, (1-e.y)*wm.Height*wm.Spacing),
						new Vector3( 0,e.yaw * (float)(Math.PI/180.0f),0) );
				}			
			
				types.Clear();
				types = null;
			}
			finally
			{
				file.Close();
			}
		}
		
		/// <summary>
		/// Expects the tree to already have a root at Nodes[0]. Type nodes go under the root, and
		/// name nodes go under their type node.
		/// </summary>
		public void FillTreeView(System.Windows.Forms.TreeView tv)
		{
			bool typeFound = false;
			bool nameFound = false;
			
			foreach(string s in typeList.Keys)
			{
				string tempType = ((EntityType)typeList[s]).Type;
				string tempName = ((EntityType)typeList[s]).Name;
				
				typeFound = false;
				int typeIndex = -1;
				// This loop has no break, so if several type nodes share the same text, the last
				// match is used.
				for(int i = 0; i < tv.Nodes[0].Nodes.Count; i++)
					if(tv.Nodes[0].Nodes[i].Text == tempType)
					{
						typeFound = true;
						typeIndex = i;
					}
					
				if(!typeFound)
					typeIndex = tv.Nodes[0].Nodes.Add(new System.Windows.Forms.TreeNode(tempType));
					
				nameFound = false;
				int nameIndex = -1;
				for(int i = 0; i < tv.Nodes[0].Nodes[typeIndex].Nodes.Count; i++)
					if(tv.Nodes[0].Nodes[typeIndex].Nodes[i].Text == tempName)
					{
						nameFound = true;
						nameIndex = i;
						break;
					}
				
				// A name already under its type is skipped. Two entries with the same type and
				// name therefore yield one node, tagged with the RelativePath of whichever entry
				// the Hashtable enumerates first.
				if(!nameFound)
				{
					System.Windows.Forms.TreeNode newTreeNode = new System.Windows.Forms.TreeNode(((EntityType)typeList[s]).Name);
					newTreeNode.Tag = ((EntityType)typeList[s]).RelativePath;
					//set the new treenodes tag so that we can find out the path
					//to be used when loading this type up in the scene and when
					//referencing it in a world file
					
					tv.Nodes[0].Nodes[typeIndex].Nodes.Add(newTreeNode); 
				}
			}
		}
		
	}
}
