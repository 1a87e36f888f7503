/*
 * Loads a text file of ObjectTemplate commands into a list of Hashtables, one per template. An
 * 'ObjectTemplate.create Type Name' line closes the previous template and starts a new one holding
 * TemplateType, TemplateName and its 1-based LineNumber. Any other 'ObjectTemplate.key value' line
 * adds key and value as strings to the current template. Clone gives a new list of shallow-copied
 * tables, so adding or removing keys in a copy leaves the original alone.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.DirectX;

namespace HeightmapEditor
{
	/// <summary>
	/// Summary description for ObjectTemplateFile.
	/// </summary>
	public class ObjectTemplateFile : System.ICloneable
	{
		private ArrayList objects = new ArrayList();
		//Collection of Hashtables
		public Hashtable this[int index] 
		{
			get 
			{ 
				// Indexes at or past Count read as null, and a set at such an index is ignored.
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
		
		public ObjectTemplateFile()
		{
		}

		public ObjectTemplateFile(string filename)
		{
			this.filename = filename;
			StringValueParser parser = new StringValueParser();
			StreamReader objects_file = new StreamReader(filename);
			string line = null;
			int line_num = 1;
			Hashtable current_object = null;

			while((line = objects_file.ReadLine()) != null)
			{
				// A line that throws is skipped without ending the load: a property before the
				// first create, a missing argument, or a key repeated within one template, which
				// makes Hashtable.Add throw.
				try
				{
					string[] items = line.Split(".".ToCharArray(), 2);
					if(items[0].ToLower() == "objecttemplate")
					{
						items[1] = items[1].Replace("  ", " ");  // Remove Double Spaces
						string[] args = items[1].Split(" ".ToCharArray());
						if(args[0].ToLower() == "create")
						{
							if(current_object != null)
							{
								AddObject(current_object);
							}

							current_object = new Hashtable();
							current_object.Add("TemplateType", args[1]);
							current_object.Add("TemplateName", args[2]);
							current_object.Add("LineNumber", line_num);
						}
						else
						{
							current_object.Add(args[0], args[1]);
						}
					}
				}
				catch
				{
				}

				line_num++;
			}

			if(current_object != null)
			{
				AddObject(current_object);
				current_object = null;
			}
			objects_file.Close();
		}

		public object Clone()
		{
			ObjectTemplateFile copy = new ObjectTemplateFile();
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

		public void AddObject(Hashtable object_information)
		{
			if(object_information != null)
			{
				// Tables lacking either name key are dropped without notice.
				if(!object_information.Contains("TemplateType") || !object_information.Contains("TemplateName"))
				{
					return;
				}

				objects.Add(object_information);
			}
		}
	}
}
