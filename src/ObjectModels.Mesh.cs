namespace HeightmapEditor
{
	public partial class ObjectModels
	{
		/// <summary>
		/// Reads mesh_directory\NAME.sm, scaled into editor space, into both caches. A missing or
		/// malformed file answers false and stores nothing.
		/// </summary>
		private bool LoadMesh(string object_name)
		{
			BF1942ModelData model = new BF1942ModelData();
			if(!BF1942ModelManager.ReadModelFile(mesh_directory + "\\" + object_name + ".sm", model, scale_factor, zdelta_factor, worldsize, width, height))
			{
				return false;
			}

			short[] mesh_indices = new short[model.total_indices];
			for(int i = 0; i < model.total_indices; i++)
			{
				mesh_indices[i] = (short)model.indices[i];
			}

			vertices[object_name] = model.vertices;
			indices[object_name] = mesh_indices;
			return true;
		}
	}
}
