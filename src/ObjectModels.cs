namespace HeightmapEditor
{
	using System;
	using System.Collections;
	using Microsoft.DirectX;

	/// <summary>
	/// Summary description for ObjectModels.
	/// </summary>
	public partial class ObjectModels
	{
		/// <summary>
		/// Both caches are keyed by the exact object name, which is case-sensitive, unlike
		/// ObjectBoundingBox.
		/// </summary>
		private Hashtable vertices = new Hashtable();
		private Hashtable indices = new Hashtable();
		private float scale_factor;
		private float zdelta_factor;
		private int worldsize;
		private int width;
		private int height;
		private string mesh_directory = "";
		
		public ObjectModels(string mesh_directory, float scale_factor, float zdelta_factor, int worldsize, int width, int height)
		{
			this.mesh_directory = mesh_directory;
			this.scale_factor = scale_factor;
			this.zdelta_factor = zdelta_factor;
			this.worldsize = worldsize;
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Loads on the first miss. A failed load stores nothing, so every later call for that name
		/// tries the mesh again.
		/// </summary>
		public bool Contains(string object_name)
		{
			if(!vertices.Contains(object_name))
			{
				if(!LoadMesh(object_name))
				{
					// Mesh not found using find path and model not previously loaded, thus model does not exist.
					return false;
				}
			}
			return true;
		}

		public Vector3[] GetVertices(string object_name)
		{                        
			if(!vertices.Contains(object_name))
			{  
				if(!LoadMesh(object_name))
				{
					// Object not found
					return null;
				}
			}

			return (Vector3[])vertices[object_name];
		}

		public short[] GetIndicies( string object_name)
		{
		
			if(!indices.Contains(object_name))
			{  
				if(!LoadMesh(object_name))
				{
					// Object not found
					return null;
				}
			}
			// Return the indices array (stored as a hashtable).
			return (short[])indices[object_name];
		}
	}
}
