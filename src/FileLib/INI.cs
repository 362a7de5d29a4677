using System;
using System.IO;

namespace FileLib
{
	public class INI
	{
		/// <summary>
		/// The value of key in [section], or "" when the file, the section or the key is missing.
		/// Names match case-insensitively.
		/// </summary>
		public static string ReadString(string file, string section, string key)
		{
			if(!File.Exists(file))
				return "";

			bool inSection = false;
			foreach(string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if(line.StartsWith("[") && line.EndsWith("]"))
					inSection = string.Compare(line.Substring(1, line.Length-2).Trim(), section, true) == 0;
				else if(inSection && line.IndexOf('=') > 0)
				{
					int eq = line.IndexOf('=');
					if(string.Compare(line.Substring(0, eq).Trim(), key, true) == 0)
						return line.Substring(eq+1).Trim();
				}
			}
			return "";
		}
	}
}
