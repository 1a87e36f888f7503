/*
 * Caches per-object data read from binary .sm mesh files in a mesh directory, keyed by lower-cased
 * object name. Contains loads the file on first request. The indexer only reads the cache and
 * returns null for names not yet loaded, so callers must call Contains first.
 */
namespace HeightmapEditor
{
	using System;
	using System.Collections;
	using System.IO;

	/// <summary>
	/// Summary description for ObjectBoundingBox.
	/// </summary>
	public class ObjectBoundingBox
	{
		private Hashtable objects = new Hashtable();
		private string xml_datafile;
		private string mesh_directory;

		public object_bbox this[string object_name]
		{
			get 
			{ 
				if(objects.Contains(object_name.ToLower()))
				{
					return (object_bbox)objects[object_name.ToLower()];
				}
				else
				{
					return null;
				}
			}
		}

		public ObjectBoundingBox(string xml_datafile, string mesh_directory)
		{
			this.xml_datafile = xml_datafile;
			this.mesh_directory = mesh_directory;
		}

		public bool Contains(string name)
		{
			if(!objects.Contains(name.ToLower()))
			{
				if(!LoadBoundingBox(name))
				{
					return false;
				}
			}
			return true;
		}

		private bool LoadBoundingBox(string object_name)
		{
			// The path uses the name's original case while the cache key is lower-cased, so names
			// differing only in case share one entry.
			if(File.Exists(mesh_directory + "\\" + object_name + ".sm"))
			{
				object_bbox	bbox = new object_bbox();
				FileStream fs = new FileStream(mesh_directory + "\\" + object_name + ".sm", FileMode.Open, FileAccess.Read);
				BinaryReader br = new BinaryReader(fs);
				try
				{
					ulong version = br.ReadUInt32();
					br.BaseStream.Seek(4, SeekOrigin.Current);  // 0

					// A version value and 4 skipped bytes come before the six floats. For versions
					// above 10 nothing more is read and all six fields stay 0, but the entry is
					// still cached and true is returned.
					if(version <= 10)
					{
						bbox.point1 = br.ReadSingle();
						bbox.point2 = br.ReadSingle();
						bbox.point3 = br.ReadSingle();
						bbox.point4 = br.ReadSingle();
						bbox.point5 = br.ReadSingle();
						bbox.point6 = br.ReadSingle();
					}
				}
				finally
				{
					br.Close();
					fs.Close();
				}

				objects[object_name.ToLower()] = bbox; 
				return true;
			}
			return false;
		}
	}

	public class object_bbox
	{
		public string name;
		public float point1;
		public float point2;
		public float point3;
		public float point4;
		public float point5;
		public float point6;
	}
}
