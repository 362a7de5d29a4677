using System;
using System.Xml;

using ScreenLib;
using MathLib;

namespace World
{
	/// <summary>
	/// Summary description for EntFactory.
	/// </summary>
	public class EntFactory
	{		
		public EntFactory()
		{
		}
		
		/// <summary>
		/// The entity kind comes from the type file named by "typepath"; anything other than
		/// "vegetation", including a node with no typepath, becomes a StaticObject.
		/// </summary>
		public static Entity MakeEnt(ScreenManager screen, XmlNode n, EntityTypeList typeList)
		{
			string type = "";
			//find out what kind of entity we are going to be making...
			foreach(XmlNode r in n.ChildNodes)
			{
				if(r.LocalName == "typepath")
				{
					//find the type of this entity from the list,
					// then grab the type string
					type = typeList.GetEntityType(r.InnerText).Type;
				}
			}
			
			Entity newEnt = null;
			
			if(type == "vegetation")
				newEnt = new Vegetation();
			else
				newEnt = new StaticObject();
			
			newEnt.Init(screen, n, typeList);
			
			return newEnt;
		}
		
		public static Entity MakeEnt(ScreenManager screen, EntityType t)
		{
			string type = t.Type;
			
			Entity newEnt = null;
			
			if(type == "vegetation")
				newEnt = new Vegetation();
			else
				newEnt = new StaticObject();
			
			newEnt.Init(screen, t);
			
			return newEnt;
		}
	}
}
