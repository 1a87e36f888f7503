using System;
using System.IO;
using System.Collections;

namespace HeightmapEditor
{
	/// <summary>
	/// A .con settings file of "Key value" lines, such as Init\Terrain.con. Keys ignore case, as in
	/// RcmReader. Lines that are not settings are kept and written back in their place.
	/// </summary>
	public class BF1942ConManager : ICloneable
	{
		// Each line in file order as { key, value }; a line that is no setting is { text, null }
		private ArrayList lines = new ArrayList();
		// Lowercased key -> its line; a repeated key finds the last one read
		private Hashtable settings = new Hashtable();

		/// <summary>
		/// The standard contents of a new map's terrain.con; nothing is written until WriteFile.
		/// </summary>
		public BF1942ConManager()
		{
			SetValue("GeometryTemplate.worldSize", "2048");
			SetValue("GeometryTemplate.yScale", "1");
			SetValue("GeometryTemplate.waterLevel", "0");
			SetValue("GeometryTemplate.seaFloorLevel", "0");
			SetValue("GeometryTemplate.texOffsetX", "0");
			SetValue("GeometryTemplate.texOffsetY", "0");
			SetValue("Console.worldSize", "2048");
		}

		/// <summary>
		/// Reads a file; a line is a setting when a space follows its first character, and the
		/// value is the rest of the line after that space.
		/// </summary>
		public BF1942ConManager(string filename)
		{
			StreamReader read = new StreamReader(filename);
			string line;
			while((line = read.ReadLine()) != null)
			{
				int space = line.IndexOf(' ');
				if(space > 0)
				{
					add_line(new string[] { line.Substring(0, space), line.Substring(space + 1) });
				}
				else
				{
					add_line(new string[] { line, null });
				}
			}
			read.Close();
		}

		private void add_line(string[] line)
		{
			lines.Add(line);
			if(line[1] != null)
			{
				settings[line[0].ToLower()] = line;
			}
		}

		public bool Contains(string key)
		{
			return settings.ContainsKey(key.ToLower());
		}

		/// <summary>
		/// The value's text, or null when the key is missing.
		/// </summary>
		public string GetValue(string key)
		{
			string[] line = (string[])settings[key.ToLower()];
			if(line == null)
			{
				return null;
			}
			return line[1];
		}

		/// <summary>
		/// Replaces the value of a key in its line, or adds the key as a new last line.
		/// </summary>
		public void SetValue(string key, string value)
		{
			string[] line = (string[])settings[key.ToLower()];
			if(line == null)
			{
				add_line(new string[] { key, value });
			}
			else
			{
				line[1] = value;
			}
		}

		public void WriteFile(string filename)
		{
			StreamWriter write = new StreamWriter(filename);
			foreach(string[] line in lines)
			{
				if(line[1] == null)
				{
					write.WriteLine(line[0]);
				}
				else
				{
					write.WriteLine(line[0] + " " + line[1]);
				}
			}
			write.Close();
		}

		/// <summary>
		/// A copy whose edits do not reach this one, as the undo history keeps.
		/// </summary>
		public object Clone()
		{
			BF1942ConManager copy = new BF1942ConManager();
			copy.lines = new ArrayList();
			copy.settings = new Hashtable();
			foreach(string[] line in lines)
			{
				copy.add_line((string[])line.Clone());
			}
			return copy;
		}
	}
}
