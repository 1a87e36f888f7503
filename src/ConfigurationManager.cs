/*
 * Keeps a key-to-value table that is read from a binary-serialized file on construction and
 * written back by SaveToFile, which the finalizer also calls.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

using System.Runtime.Serialization.Formatters.Binary;

namespace HeightmapEditor
{
	public class ConfigurationManager
	{
		string storage_filename;
		Hashtable configuration = new Hashtable();

		public ConfigurationManager(string filename)
		{
			storage_filename = filename;

			LoadFromFile();
		}

		/// <summary>
		/// Writes the table again when the object is finalized.
		/// </summary>
		~ConfigurationManager()
		{
			SaveToFile();
		}

		/// <summary>
		/// Any read or deserialization error is swallowed and leaves the existing table unchanged.
		/// </summary>
		public void LoadFromFile()
		{
			if(File.Exists(storage_filename))
			{
				try
				{
					System.IO.Stream stream = File.Open(storage_filename, FileMode.Open, FileAccess.Read);
					try
					{
						BinaryFormatter serializer = new BinaryFormatter();
						configuration = (Hashtable)serializer.Deserialize(stream);
					}
					finally
					{
						stream.Close();
					}
				}
				catch
				{
				}
			}
		}

		public void SaveToFile()
		{
			try
			{
				System.IO.Stream stream = File.Open(storage_filename, FileMode.OpenOrCreate, FileAccess.Write);
				BinaryFormatter serializer = new BinaryFormatter();
				serializer.Serialize(stream, configuration);
				stream.Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// A missing key returns a boxed false, so only Contains can tell it apart from a stored
		/// false.
		/// </summary>
		public object GetValue(string key)
		{
			if (!configuration.Contains(key))
				return false;

			return configuration[key];
		}

		/// <summary>
		/// Adds a new key or overwrites an existing value, and always returns true.
		/// </summary>
		public bool SetValue(string key, object value)
		{
			if (configuration.Contains(key))
				configuration[key] = value;
			else
				configuration.Add(key, value);

			return true;
		}

		public bool Contains(string key)
		{
			if (configuration.Contains(key))
				return true;

			return false;
		}

		public int Count()
		{
			return configuration.Count;
		}
	}
}
