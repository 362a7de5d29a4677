/*
 * Builds an entity type record from a definition file path relative to the startup folder, reading
 * its type from the file's "properties" section and deriving a display name from the file name;
 * properties expose the constructor-set values.
 */
using System;
using System.Windows.Forms;
using System.IO;
using FileLib;

namespace World {
	//describes a single entity type loaded from its definition file
	
        public class EntityType {
                public string fullPath="";
                public string relativePath="";
                public string name="";
                public string type="";
                public EntityType (string rpath) {
                        relativePath=rpath;
                        // Joined with a backslash, so "ents\orc.ini" becomes
                        // StartupPath\ents\orc.ini.
                        fullPath=Application.StartupPath+"\\"+relativePath;
                        type=INI.ReadString (fullPath,"properties","type");
                        name=Path.GetFileNameWithoutExtension (relativePath);
                        // The name drops the extension and turns underscores into spaces, so
                        // "dark_elf.ini" gives "dark elf".
                        name=name.Replace ("_", " ");
                }
                public string FullPath { get { return fullPath; } }
                public string RelativePath { get { return relativePath; } }
                public string Name { get { return name; } }
                public string Type { get { return type; } }
        }

}
