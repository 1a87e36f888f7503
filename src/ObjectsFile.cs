/*
 * Reads, edits and writes a text file of Object commands, keeping each object as a Hashtable.
 * 'Object.create Type' starts an object and later 'Object.key value' lines fill it in. Position,
 * rotation and scale are parsed into Vector3, and team and OS id into int. AddObject fills in any
 * missing transforms, which the editing methods rely on when they cast those entries.
 * SaveObjectFile writes the list back out, choosing fields by ObjectMode.
 */
namespace HeightmapEditor
{
	using System;
	using System.IO;
	using System.Collections;
	using Microsoft.DirectX;

	public class ObjectsFile : System.ICloneable
	{
		/// <summary>
		/// Objects in file order; the int ids taken by the editing methods are positions in this
		/// list.
		/// </summary>
		private ArrayList objects = new ArrayList();

		//Collection of Hashtables
		public Hashtable this[int index] 
		{
			get 
			{ 
				if(index < objects.Count)
				{
					return (Hashtable)objects[index];
				}
				else
				{
					return null;
				}
			}
			set  
			{ 
				if(index < objects.Count)
				{
					objects[index] = value; 
				}
			}
		}

		private string filename;

		public ObjectsFile()
		{
		}
		
		public ObjectsFile(string filename)
		{
			this.filename = filename;
			StringValueParser parser = new StringValueParser();
			StreamReader objects_file = new StreamReader(filename);
			string line = null;
			int line_num = 1;
			Hashtable current_object = null;

			while((line = objects_file.ReadLine()) != null)
			{
				// A line that throws is skipped without stopping the load, e.g. a property before
				// any create or a key repeated within one object.
				try
				{
					// Splitting at the first dot only keeps dotted keys whole:
					// 'Object.geometry.scale 1/2/1' gives 'Object' and 'geometry.scale 1/2/1'.
					string[] items = line.Split(".".ToCharArray(), 2);
					if(items[0].ToLower() == "object")
					{
						items[1] = items[1].Replace("  ", " ");  // Remove Double Spaces
						// args[1] is the value; anything after a further space is not read.
						string[] args = items[1].Split(" ".ToCharArray());
						if(args[0].ToLower() == "create")
						{
							if(current_object != null)
							{
								AddObject(current_object);
							}

							current_object = new Hashtable();
							current_object.Add("ObjectType", args[1]);
							current_object.Add("LineNumber", line_num);
						}
						else if(args[0].ToLower() == "absoluteposition")
						{
							string[] components = args[1].Split("/".ToCharArray());
							// With fewer than three slash-separated parts the key stays unset and
							// AddObject later fills in (0,0,0); if parsing any part throws, the
							// whole vector is zeroed instead.
							if(components.Length >= 3)
							{
								Vector3 position = new Vector3();
								try
								{
									position.X = parser.ParseFloat(components[0]);
									position.Y = parser.ParseFloat(components[1]);
									position.Z = parser.ParseFloat(components[2]);
								}
								catch
								{
									position.X = 0;
									position.Y = 0;
									position.Z = 0;
								}
							
								current_object.Add("absolutePosition", position);
							}
						}
						else if(args[0].ToLower() == "rotation")
						{
							string[] components = args[1].Split("/".ToCharArray());
							if(components.Length >= 3)
							{
								Vector3 rotation = new Vector3();
								try
								{
									rotation.X = parser.ParseFloat(components[0]);
									rotation.Y = parser.ParseFloat(components[1]);
									rotation.Z = parser.ParseFloat(components[2]);
								}
								catch
								{
									rotation.X = 0;
									rotation.Y = 0;
									rotation.Z = 0;
								}
							
								current_object.Add("rotation", rotation);
							}
						}
						else if(args[0].ToLower() == "geometry.scale")
						{
							string[] components = args[1].Split("/".ToCharArray());
							if(components.Length >= 3)
							{
								Vector3 scale = new Vector3();
								try
								{
									scale.X = parser.ParseFloat(components[0]);
									scale.Y = parser.ParseFloat(components[1]);
									scale.Z = parser.ParseFloat(components[2]);
								}
								catch
								{
									// Scale falls back to (1,1,1) rather than zero, the same
									// default AddObject adds.
									scale.X = 1;
									scale.Y = 1;
									scale.Z = 1;
								}
							
								current_object.Add("geometry.scale", scale);
							}
						}
						else if(args[0].ToLower() == "setteam")
						{
							int team;
							try
							{
								team = parser.ParseInt(args[1]); 
							}
							catch
							{
								// A team value that fails to parse is stored as 0, and the same
								// holds for setOSId below.
								team = 0;
							}
							current_object.Add("setTeam", team);
						}
						else if(args[0].ToLower() == "setosid")
						{
							int os_id;
							try
							{
								os_id = parser.ParseInt(args[1]); 
							}
							catch
							{
								os_id = 0;
							}
							current_object.Add("setOSId", os_id);
						}
						else
						{
							// Any other key is kept as its raw string; SaveObjectFile writes only
							// the six known keys, so these are not saved.
							current_object.Add(args[0], args[1]);
						}
					}
				}
				catch
				{
				}

				line_num++;
			}

			// The last object has no following create line to add it, so it is added here.
			if(current_object != null)
			{
				AddObject(current_object);
				current_object = null;
			}
			objects_file.Close();
		}

		public object Clone()
		{
			ObjectsFile copy = new ObjectsFile();
			copy.filename = this.filename;
			copy.objects = new ArrayList();
			foreach(Hashtable object_information in this.objects)
			{
				copy.objects.Add(object_information.Clone());
			}

			return copy;
		}

		public int num_objects()
		{
			return objects.Count;
		}

		/// <summary>
		/// Hashtable does not override Equals, so this finds the exact table instance, such as one
		/// taken from the indexer, and returns -1 otherwise.
		/// </summary>
		public int index_of(Hashtable info)
		{
			return objects.IndexOf(info);
		}

		public bool SaveObjectFile(ObjectMode mode)
		{
			// An object list built by the parameterless constructor has no filename, so this
			// overload returns false for it; Clone copies the filename.
			if(filename != null)
			{
				return SaveObjectFile(mode, filename);
			}
			else
			{
				return false;
			}
		}

		public bool SaveObjectFile(ObjectMode mode, string filename)
		{
			// Before overwriting, the existing file is copied to name.bak, deleting any older .bak
			// first.
			if(File.Exists(filename))
			{
				if(File.Exists(filename + ".bak"))
				{
					File.Delete(filename + ".bak");
				}
				File.Copy(filename, filename + ".bak");
			}
			StreamWriter writer = new StreamWriter(filename, false);
			StringValueParser parser = new StringValueParser();

			foreach(Hashtable object_information in objects)
			{
				// Each object is written as a 'rem' banner, its create line, its properties and a
				// blank separator line.
				if(object_information.Contains("ObjectType"))
				{
					writer.WriteLine("rem *** " + (string)object_information["ObjectType"] + " ***");
					writer.WriteLine("Object.create " + (string)object_information["ObjectType"]);
				}

				if(object_information.Contains("absolutePosition"))
				{
					Vector3 pos = (Vector3)object_information["absolutePosition"];
					writer.WriteLine("Object.absolutePosition " + parser.WriteValue(pos.X) + "/" + parser.WriteValue(pos.Y) + "/" + parser.WriteValue(pos.Z));
				}
				
				// Rotation is never written in Control mode; in other modes only a non-zero
				// rotation is written, except in FileEditor mode, which also writes 0/0/0.
				if(object_information.Contains("rotation") && (mode != ObjectMode.Control))
				{
					Vector3 rot = (Vector3)object_information["rotation"];
					if(rot.X != 0 || rot.Y != 0 || rot.Z != 0 || (mode == ObjectMode.FileEditor))
					{
						writer.WriteLine("Object.rotation " + parser.WriteValue(rot.X) + "/" + parser.WriteValue(rot.Y) + "/" + parser.WriteValue(rot.Z));
					}
				}
				
				// Scale is omitted in Control, Spawn and Soldier modes, and in other modes only a
				// scale other than 1/1/1 is written.
				if(object_information.Contains("geometry.scale") && (mode != ObjectMode.Control) && (mode != ObjectMode.Spawn) && (mode != ObjectMode.Soldier))
				{
					Vector3 scale = (Vector3)object_information["geometry.scale"];
					if(scale.X != 1 || scale.Y != 1 || scale.Z != 1)
					{
						writer.WriteLine("Object.geometry.scale " + parser.WriteValue(scale.X) + "/" + parser.WriteValue(scale.Y) + "/" + parser.WriteValue(scale.Z));
					}
				}
				
				if(object_information.Contains("setTeam"))
				{
					int team = (int)object_information["setTeam"];
					writer.WriteLine("Object.setTeam " + team);
				}
				
				if(object_information.Contains("setOSId"))
				{
					int os_id = (int)object_information["setOSId"];
					writer.WriteLine("Object.setOSId " + os_id);
				}

				writer.WriteLine("");
			}

			writer.Close();

			return true;
		}

		public void AddObject(Hashtable object_information)
		{
			// Null and tables without ObjectType are ignored. Otherwise absent transforms get
			// position (0,0,0), rotation (0,0,0) and scale (1,1,1), so the editing methods' casts
			// to Vector3 find a value.
			if(object_information != null)
			{
				if(!object_information.Contains("ObjectType"))
				{
					return;
				}

				if(!object_information.Contains("absolutePosition"))
				{
					object_information.Add("absolutePosition", new Vector3(0, 0, 0));
				}
				if(!object_information.Contains("rotation"))
				{
					object_information.Add("rotation", new Vector3(0, 0, 0));
				}
				if(!object_information.Contains("geometry.scale"))
				{
					object_information.Add("geometry.scale", new Vector3(1, 1, 1));
				}

				objects.Add(object_information);
			}
		}

		public void RemoveObject(int object_id)
		{
			// Ids at or past Count are ignored; removing one shifts every later object's id down
			// by one.
			if(object_id < objects.Count)
			{
				objects.RemoveAt(object_id);
			}
		}

		public void ChangeObjectPosition(int object_id, float delta_x, float delta_y, float delta_z)
		{
			// Vector3 is a struct, so the cast gives a copy and the changed vector must be stored
			// back into the table or the edit is lost; e.g. position (10,0,5) with deltas (1,2,-5)
			// becomes (11,2,0).
			Hashtable element = (Hashtable)objects[object_id];
			Vector3 position = (Vector3)element["absolutePosition"];
			position.X += delta_x;
			position.Y += delta_y;
			position.Z += delta_z;
			element["absolutePosition"] = position;
			objects[object_id] = element;
		}

		public void SetObjectPosition(int object_id, float x, float y, float z)
		{
			// The same copy-and-store-back is needed here, since the unboxed Vector3 is a copy.
			Hashtable element = (Hashtable)objects[object_id];
			Vector3 position = (Vector3)element["absolutePosition"];
			position.X = x;
			position.Y = y;
			position.Z = z;
			element["absolutePosition"] = position;
			objects[object_id] = element;
		}

		public void ChangeObjectRotation(int object_id, float yaw, float pitch, float roll)
		{
			// X holds yaw, Y pitch and Z roll, the order in which SaveObjectFile writes the
			// rotation.
			Hashtable element = (Hashtable)objects[object_id];
			Vector3 rotation = (Vector3)element["rotation"];
			rotation.X += yaw;
			rotation.Y += pitch;
			rotation.Z += roll;
			element["rotation"] = rotation;
			objects[object_id] = element;
		}

		public void SetObjectRotation(int object_id, float yaw, float pitch, float roll)
		{
			Hashtable element = (Hashtable)objects[object_id];
			Vector3 rotation = (Vector3)element["rotation"];
			rotation.X = yaw;
			rotation.Y = pitch;
			rotation.Z = roll;
			element["rotation"] = rotation;
			objects[object_id] = element;
		}

		public void ChangeObjectScale(int object_id, float delta_x, float delta_y, float delta_z)
		{
			// Deltas are added to the scale, so (1,1,1) plus (0.5,0,0) gives (1.5,1,1); going back
			// to exactly 1/1/1 drops the line on save.
			Hashtable element = (Hashtable)objects[object_id];
			Vector3 scale = (Vector3)element["geometry.scale"];
			scale.X += delta_x;
			scale.Y += delta_y;
			scale.Z += delta_z;
			element["geometry.scale"] = scale;
			objects[object_id] = element;
		}

		public void SetObjectScale(int object_id, float x, float y, float z)
		{
			Hashtable element = (Hashtable)objects[object_id];
			Vector3 scale = (Vector3)element["geometry.scale"];
			scale.X = x;
			scale.Y = y;
			scale.Z = z;
			element["geometry.scale"] = scale;
			objects[object_id] = element;
		}
		
	}
}
