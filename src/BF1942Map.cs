using System;
using System.IO;
using System.Collections;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace HeightmapEditor
{
	public class BF1942Map : ICloneable
	{
		private int		heightmap_width = 256;
		private int		heightmap_height = 256;
		private string	filename;

		private ushort[,] heightmap_data;

		private	double	map_yscale = 1.0;
		private int		map_worldsize = 2048;
		private	float	map_water_level = 0.0f;
		private int		texture_x_offset = 0;
		private int		texture_y_offset = 0;

		// Map Objects For Gameplay etc
		public	BF1942ConManager terrain_con = null;
		public	ObjectsFile static_objects = null;
		public	ObjectsFile control_objects = null;
		public	ObjectsFile spawn_objects = null;
		public	ObjectsFile object_objects = null;

		public	string	FileName
		{
			get
			{
				return filename;
			}
		}

		public	int		Width
		{
			get
			{
				return heightmap_width;
			}
		}

		public	int		Height
		{
			get
			{
				return heightmap_height;
			}
		}

		public double yScale
		{
			get
			{
				return map_yscale;
			}
		}

		public int WorldSize
		{
			get
			{
				return map_worldsize;
			}
		}

		// this[x,y] gets the value at a location
		public float this[int x, int y]
		{
			get
			{
				// Coordinates are 1-based in x: x=1 reads column 0, and x equal to Width wraps
				// back to column Width-1 via the modulo. y is 0-based and is only clamped, never
				// wrapped.
				x = (x-1) % this.Width;
				if (x > heightmap_width - 1)
				{
					x = heightmap_width - 1;
				}
				else if (x < 0)
				{
					x = 0;
				}

				if (y > heightmap_height - 1)
				{
					y = heightmap_height - 1;
				}
				else if (y < 0)
				{
					y = 0;
				}

				// A raw value of 65535 with yScale 1.0 gives about 255.996; the scale is per 256
				// raw steps, so 256 raw units are 1.0 at yScale 1.0.
				return (float)(heightmap_data[x, y] * (map_yscale / 256));
			}
		}

		public float WaterLevel
		{
			get
			{
				return map_water_level;
			}
		}

		public int TextureXOffset
		{
			get
			{
				return texture_x_offset;
			}
		}

		public int TextureYOffset
		{
			get
			{
				return texture_y_offset;
			}
		}

		public int NumTextureSegments
		{
			get
			{
				return heightmap_width/64;
			}
		}

		private string game_type = "conquest";
		public	string GameType
		{
			get
			{
				return game_type;
			}
			set
			{
				// Any value outside the four accepted strings is ignored silently, and the old
				// mode is kept.
				if (value == "conquest" || value == "tdm" || 
					value == "coop" || value == "ctf") 
				{
					game_type = value;
					if (filename != null) 
					{
						// Changing the mode reloads that mode's objects from disk and drops
						// unsaved edits to the previous mode's objects. This happens only when a
						// filename is set.
						LoadGameObjects(game_type, filename); 
					}
				}

			}
		}

		public	FalloffFactor falloff_factor;

		// random offsets of the roughen and fractal edits
		private Random random = new Random();

		public BF1942Map(int width, int height, string game_type)
		{
			// Sizes are forced to at least 1 so the array and the averaging loops never have a
			// zero dimension.
			if (width < 1) { width = 1; }
			if (height < 1) { height = 1; }

			filename = null;
			heightmap_width = width;
			heightmap_height = height;

			heightmap_data = new ushort[width, height];

			terrain_con = new BF1942ConManager();

			map_worldsize = 2048;
			map_yscale = 1.0f;
			map_water_level = 0.0f;
			texture_x_offset = 0;
			texture_y_offset = 0;

			// loaded object information
			this.game_type = game_type;
			static_objects = new ObjectsFile();
			control_objects = new ObjectsFile();
			spawn_objects = new ObjectsFile();
			object_objects = new ObjectsFile();
		}

		//----------------------------------------------------------
		// clone this instance, returning a reference to the clone
		//----------------------------------------------------------
		public object Clone()
		{
			// The constructor already allocates the array and the object files; these are replaced
			// below by deep copies so edits to the clone never touch this map.
			BF1942Map returnValue = new BF1942Map(this.heightmap_width, this.heightmap_height, this.game_type);

			if (this.filename != null)
			{
				returnValue.filename = (string)this.filename.Clone();
			}

			returnValue.heightmap_data = (ushort [,])this.heightmap_data.Clone();
			returnValue.heightmap_width = this.heightmap_width;
			returnValue.heightmap_height = this.heightmap_height;

			if (this.terrain_con != null)
			{
				returnValue.terrain_con = (BF1942ConManager)this.terrain_con.Clone();
			}
			if (this.static_objects != null)
			{
				returnValue.static_objects = (ObjectsFile)this.static_objects.Clone();
			}
			if (this.control_objects != null)
			{
				returnValue.control_objects = (ObjectsFile)this.control_objects.Clone();
			}
			if (this.spawn_objects != null)
			{
				returnValue.spawn_objects = (ObjectsFile)this.spawn_objects.Clone();
			}
			if (this.object_objects != null)
			{
				returnValue.object_objects = (ObjectsFile)this.object_objects.Clone();
			}

			returnValue.map_water_level = this.map_water_level;
			returnValue.map_worldsize = this.map_worldsize;
			returnValue.map_yscale = this.map_yscale;
			returnValue.texture_x_offset = this.texture_x_offset;
			returnValue.texture_y_offset = this.texture_y_offset;
			// game_type is always set by the constructor path, but a null passed to the
			// constructor would make this Clone call throw.
			returnValue.game_type = (string)this.game_type.Clone();
			returnValue.falloff_factor = this.falloff_factor;

			return returnValue;
		}

		//----------------------------------------------------------
		// Load A UINT16 .Raw file to work on in the heightmap editor
		//----------------------------------------------------------
		public bool LoadBF1942Heightmap(string filename, int width, int height)
		{
			if (width < 1) { width = 1; }
			if (height < 1) { height = 1; }

			FileStream file = new FileStream(filename, FileMode.Open,
				FileAccess.Read);

			// BF1942 Heightmaps are UINT16 with a 256x256 Resolution
			int bytesInFile = 2 * (width * height);
			// The file length must match width*height*2 exactly. For 256x256 that is 131072 bytes;
			// anything else throws before any state is changed.
			if (file.Length != bytesInFile)
			{
				long file_length = file.Length;
				file.Close();
				throw new Exception("File length is different than expected length (" + file_length.ToString() + " / " + 
					bytesInFile.ToString() + ") - This is an invalid BF1942 Heightmap File");
			}

			// State is replaced only after the length check passes, so a rejected file leaves the
			// current map untouched.
			this.filename = filename;
			heightmap_width = width;
			heightmap_height = height;

			heightmap_data = new ushort[width, height];

			int column = 0;
			int row = 0;
			while (file.Position < file.Length)
			{
				// convert from intel format
				int low_byte = file.ReadByte();
				int high_byte = file.ReadByte();
				// Each file row is stored mirrored in x: the first value of a row lands in column
				// width-1. SaveHeightmap undoes this mirror so a load then save keeps the file
				// order.
				heightmap_data[width-column-1, row] = (ushort)(low_byte + (high_byte << 8));

				if (++column >= width)
				{
					column = 0;
					if (++row >= height) { break; }
				}
			}

			file.Close();

			// The companion files are looked up next to the raw file. The terrain.con values are
			// read (force_defaults false) only for a native 16-bit load.
			LoadTerrainCon(filename, false);
			LoadStaticObjects(filename);
			LoadGameObjects(game_type, filename);
            
			return true;
		}

		//----------------------------------------------------------
		// Load A UINT8 .Raw file to work on in the heightmap editor
		//----------------------------------------------------------
		public bool Import8bitRaw(string filename, int width, int height)
		{
			if (width < 1) { width = 1; }
			if (height < 1) { height = 1; }

			FileStream file = new FileStream(filename, FileMode.Open,
				FileAccess.Read);

			// 8 BIT Heightmaps are 8 bits with a usual 256x256 Resolution
			int bytesInFile = (width * height);
			if (file.Length != bytesInFile)
			{
				long file_length = file.Length;
				file.Close();
				throw new Exception("File length is different than expected length (" + file_length.ToString() + " / " + 
					bytesInFile.ToString() + ") - This is an invalid BF1942 Heightmap File");
			}

			// Clearing the filename means SaveHeightmap() without a path returns false until a
			// path is given, so an import never overwrites its source.
			this.filename = null;
			heightmap_width = width;
			heightmap_height = height;

			heightmap_data = new ushort[width, height];

			int column = 0;
			int row = 0;
			while (file.Position < file.Length)
			{
				int eight_bit = file.ReadByte();
				// Each 8-bit sample goes into the high byte, so 255 becomes 65280 and 1 becomes
				// 256. The low byte is always zero.
				heightmap_data[width-column-1, row] = (ushort)(eight_bit << 8);

				if (++column >= width)
				{
					column = 0;
					if (++row >= height) { break; }
				}
			}

			file.Close();

			// Settings are forced to defaults, but object files beside the imported file are still
			// loaded.
			LoadTerrainCon(filename, true);
			LoadStaticObjects(filename);
			LoadGameObjects(game_type, filename);
            
			return true;
		}

		// Import a Bitmap File - it's width and height become the width and height of the heightmap
		// The bitmap's color values become the value of the heightmap.
		// x = width of bitmap
		// y = height of bitmap
		// z = color value of pixel at (x,y)
		public bool ImportBitmap(string filename)
		{
			Bitmap bm = new Bitmap(filename);

			this.filename = null;

			heightmap_width = bm.Width;
			heightmap_height = bm.Height;

			heightmap_data = new ushort[heightmap_width, heightmap_height];

			// loaded from a bitmap, no offsetx, offsety or yScale, fill in defaults
			for (int x = 0; x < heightmap_width; x++)
			{
				for (int y = 0; y < heightmap_height; y++)
				{
					// Only the red channel is used. The bitmap is mirrored in x, like the raw
					// loaders, so saving gives the usual orientation.
					heightmap_data[x, y] = (ushort)(bm.GetPixel(bm.Width-x-1, y).R << 8);
				}
			}
			bm.Dispose();

			LoadTerrainCon(filename, true);
			LoadStaticObjects(filename);
			LoadGameObjects(game_type, filename);

			return true;
		}

		// grab the appropriate information from the terrain.con file
		// if force_defaults == true, no matter the file that we're 
		// loading, we will use the defaults.
		private void LoadTerrainCon(string heightmap_filename, bool force_defaults)
		{
			StringValueParser values_parser = new StringValueParser();

			// build the path to the terrain.con file
			string map_directory = heightmap_filename.Substring(0, heightmap_filename.LastIndexOfAny("\\/".ToCharArray()));

			// check if a terrain.con file exists
			if (System.IO.File.Exists(map_directory + @"\Init\Terrain.con")
				&& !force_defaults)
			{
				// it does, load it and parse any special data for operations we need
				terrain_con = new BF1942ConManager(map_directory + @"\Init\Terrain.con");

				// parse details we need
				if (terrain_con.Contains("GeometryTemplate.worldSize"))
				{
					// Parsed values are clamped to what the editor accepts: worldSize 1024..4096,
					// yScale 0.01..5, waterLevel 0..256, and offsets no lower than 0. A missing
					// key resets that field to its default instead of keeping the old value.
					map_worldsize = values_parser.ParseInt(terrain_con.GetValue("GeometryTemplate.worldSize"), 2048);
					if (map_worldsize < 1024) map_worldsize = 1024;
					if (map_worldsize > 4096) map_worldsize = 4096;
				}
				else
				{
					map_worldsize = 2048;
				}

				if (terrain_con.Contains("GeometryTemplate.yScale"))
				{
					map_yscale = values_parser.ParseDouble(terrain_con.GetValue("GeometryTemplate.yScale"), 1.0);
					if (map_yscale < 0.01) map_yscale = 0.01;
					if (map_yscale > 5) map_yscale = 5;
				}
				else
				{
					map_yscale = 1.0;
				}

				if (terrain_con.Contains("GeometryTemplate.waterLevel"))
				{
					map_water_level = values_parser.ParseFloat(terrain_con.GetValue("GeometryTemplate.waterLevel"), 0.0f);
					if (map_water_level < 0) map_water_level = 0;
					if (map_water_level > 256) map_water_level = 256;
				}
				else
				{
					map_water_level = 0.0f;
				}

				if (terrain_con.Contains("GeometryTemplate.texOffsetX"))
				{
					texture_x_offset = values_parser.ParseInt(terrain_con.GetValue("GeometryTemplate.texOffsetX"), 0);
					if (texture_x_offset < 0) texture_x_offset = 0;
				}
				else
				{
					texture_x_offset = 0;
				}

				if (terrain_con.Contains("GeometryTemplate.texOffsetY"))
				{
					texture_y_offset = values_parser.ParseInt(terrain_con.GetValue("GeometryTemplate.texOffsetY"), 0);
					if (texture_y_offset < 0) texture_y_offset = 0;
				}
				else
				{
					texture_y_offset = 0;
				}
			}
			else
			{
				// it doesn't create a new one and fill in the standard contents
				// don't write it out just yet
				terrain_con = new BF1942ConManager();
				map_worldsize = 2048;
				map_yscale = 1.0;
				map_water_level = 0.0f;
				texture_x_offset = 0;
				texture_y_offset = 0;
			}
		}

		private void LoadStaticObjects(string heightmap_filename)
		{
			// build the path to the objects file
			string map_directory = heightmap_filename.Substring(0, heightmap_filename.LastIndexOfAny("\\/".ToCharArray()));
			
			// load up the static objects file
			if (System.IO.File.Exists(map_directory + @"\staticobjects.con"))
			{
				static_objects = new ObjectsFile(map_directory + @"\staticobjects.con");
			}
			else
			{
				static_objects = new ObjectsFile();
			}
		}

		/// <summary>
		/// The game_type value becomes a subfolder name, so the object files of each mode live in
		/// separate directories beside the map.
		/// </summary>
		private void LoadGameObjects(string game_type, string heightmap_filename)
		{
			// build the path to the objects files
			string objects_directory_pathname = heightmap_filename.Substring(0, heightmap_filename.LastIndexOfAny("\\/".ToCharArray()));

			// load up the game objects files
			if (System.IO.File.Exists(objects_directory_pathname + @"\" + game_type + @"\controlpoints.con"))
			{
				control_objects = new ObjectsFile(objects_directory_pathname + @"\" + game_type + @"\controlpoints.con");
			}
			else
			{
				control_objects = new ObjectsFile();
			}
			if (System.IO.File.Exists(objects_directory_pathname + @"\" + game_type + @"\soldierspawns.con"))
			{
				spawn_objects = new ObjectsFile(objects_directory_pathname + @"\" + game_type + @"\soldierspawns.con");
			}
			else
			{
				spawn_objects = new ObjectsFile();
			}
			if (System.IO.File.Exists(objects_directory_pathname + @"\" + game_type + @"\objectspawns.con"))
			{
				object_objects = new ObjectsFile(objects_directory_pathname + @"\" + game_type + @"\objectspawns.con");
			}
			else
			{
				object_objects = new ObjectsFile();
			}
		}

		//----------------------------------------------------------
		// Save A UINT16 .Raw File for use with the BF1942 Engine
		//----------------------------------------------------------
		public bool SaveHeightmap()
		{
			if (filename == null) { return false; }

			FileStream file = new FileStream(filename, FileMode.Create,
				FileAccess.Write, FileShare.None);

			// The outer loop walks file rows and the inner loop walks mirrored columns, which is
			// the reverse of the read mapping in LoadBF1942Heightmap.
			try
			{
				for (int row = 0; row < heightmap_height; row++)
				{
					for (int column = 0; column < heightmap_width; column++)
					{
						// write to intel format
						file.WriteByte((byte)(heightmap_data[heightmap_width-column-1, row] & 0xFF));
						file.WriteByte((byte)(heightmap_data[heightmap_width-column-1, row] >> 8));
					}
				}
			}
			finally
			{
				file.Close();
			}

			// ok, finally, save the few files we need
			// anything for editing needs to done before hand, there's no point
			// to saving this information in the Heightmap Editor, as we'll never be
			// able to read it.
			string save_path = filename.Substring(0, filename.LastIndexOfAny("\\/".ToCharArray()));
			if (!System.IO.Directory.Exists(save_path + @"\Init"))
			{
				System.IO.Directory.CreateDirectory(save_path + @"\Init");
			}
			terrain_con.WriteFile(save_path + @"\Init" + @"\Terrain.con");

			if (!System.IO.Directory.Exists(save_path + @"\" + game_type))
			{
				System.IO.Directory.CreateDirectory(save_path + @"\" + game_type);
			}
			static_objects.SaveObjectFile(ObjectMode.Static, save_path + @"\staticobjects.con");
			// The file names here are spelt as on load, since file names may be case-sensitive.
			object_objects.SaveObjectFile(ObjectMode.Spawn, save_path + @"\" + game_type +  @"\objectspawns.con");
			spawn_objects.SaveObjectFile(ObjectMode.Soldier, save_path + @"\" + game_type +  @"\soldierspawns.con");
			control_objects.SaveObjectFile(ObjectMode.Control, save_path + @"\" + game_type +  @"\controlpoints.con");

			return true;
		}

		//----------------------------------------------------------
		// Save A UINT16 .Raw File for use with the BF1942 Engine
		//----------------------------------------------------------
		public bool SaveHeightmap(string heightmap_filename)
		{
			filename = heightmap_filename;
			return SaveHeightmap();
		}

		//------------------------
		// Update Local Variables
		//------------------------
		public void reload_local_con()
		{
			StringValueParser values_parser = new StringValueParser();

			// parse details we need
			if (terrain_con.Contains("GeometryTemplate.worldSize"))
			{
				map_worldsize = values_parser.ParseInt(terrain_con.GetValue("GeometryTemplate.worldSize"), 2048);
				if (map_worldsize < 1024) map_worldsize = 1024;
				if (map_worldsize > 4096) map_worldsize = 4096;
			}
			else
			{
				map_worldsize = 2048;
			}

			if (terrain_con.Contains("GeometryTemplate.yScale"))
			{
				map_yscale = values_parser.ParseDouble(terrain_con.GetValue("GeometryTemplate.yScale"), 1.0);
				if (map_yscale < 0.01) map_yscale = 0.01;
				if (map_yscale > 5) map_yscale = 5;
			}
			else
			{
				map_yscale = 1.0;
			}

			if (terrain_con.Contains("GeometryTemplate.waterLevel"))
			{
				map_water_level = values_parser.ParseFloat(terrain_con.GetValue("GeometryTemplate.waterLevel"), 0.0f);
				if (map_water_level < 0) map_water_level = 0;
				if (map_water_level > 256) map_water_level = 256;
			}
			else
			{
				map_water_level = 0.0f;
			}

			if (terrain_con.Contains("GeometryTemplate.texOffsetX"))
			{
				texture_x_offset = values_parser.ParseInt(terrain_con.GetValue("GeometryTemplate.texOffsetX"), 0);
				if (texture_x_offset < 0) texture_x_offset = 0;
			}
			else
			{
				texture_x_offset = 0;
			}

			if (terrain_con.Contains("GeometryTemplate.texOffsetY"))
			{
				texture_y_offset = values_parser.ParseInt(terrain_con.GetValue("GeometryTemplate.texOffsetY"), 0);
				if (texture_y_offset < 0) texture_y_offset = 0;
			}
			else
			{
				texture_y_offset = 0;
			}
		}

		public void reload_resources()
		{
			if (filename == null) { return; }

			LoadTerrainCon(filename, false);
			LoadStaticObjects(filename);
			LoadGameObjects(game_type, filename);
		}

		/// <summary>
		/// Every object file is assumed non-null here; the constructor and loaders always assign
		/// one.
		/// </summary>
		public int total_objects()
		{
			int total = 0;

			total += static_objects.num_objects();
			total += control_objects.num_objects();
			total += spawn_objects.num_objects();
			total += object_objects.num_objects();

			return total;
		}
		
		public int num_static_objects()
		{
			return static_objects.num_objects();
		}

		public int num_control_objects()
		{
			return control_objects.num_objects();
		}

		/// <summary>
		/// The naming is crossed: spawn_objects holds soldier spawns and object_objects holds
		/// object spawns, matching the ObjectMode mapping in AddObject.
		/// </summary>
		public int num_soldier_objects()
		{
			return spawn_objects.num_objects();
		}

		public int num_spawn_objects()
		{
			return object_objects.num_objects();
		}

		//-----------------------------
		// Gets The Terrain At A Point
		//-----------------------------
		public ushort terrain_height(int x, int y)
		{
			// This uses the same 1-based x and wrapped lookup as the indexer, but returns the raw
			// 16-bit value without scaling.
			x = (x-1) % this.Width;
			if (x > heightmap_width - 1)
			{
				x = heightmap_width - 1;
			}
			else if (x < 0)
			{
				x = 0;
			}

			if (y > heightmap_height - 1)
			{
				y = heightmap_height - 1;
			}
			else if (y < 0)
			{
				y = 0;
			}

			return heightmap_data[x,y];
		}

		//--------------------------------------------------
		// Smooths Entire Terrain - Slow Function - Causes Map To Look Really Blurry
		//--------------------------------------------------
		public void smooth_all()
		{
			smooth_all(1);
		}

		/// <summary>
		/// Each cell becomes the mean of its (2*detail+1)^2 neighbourhood, clipped at the edges.
		/// Averaging happens in place, so cells later in the scan already see smoothed neighbours.
		/// With detail 1 an interior cell averages 9 values and a corner cell averages 4.
		/// </summary>
		public void smooth_all(int detail)
		{
			for(int x = 0; x < this.Width; x++)
			{
				for(int y = 0; y < this.Height; y++)
				{
					int amout = 0, num = 0;

					int tx_start = x - detail;
					if (tx_start < 0) tx_start = 0;
					int tx_end = x + detail;
					if (tx_end > this.Width - 1) tx_end = this.Width - 1;

					for(int tx = tx_start; tx <= tx_end; tx++)
					{
						int ty_start = y - detail;
						if (ty_start < 0) ty_start = 0;
						int ty_end = y + detail;
						if (ty_end > this.Height - 1) ty_end = this.Height - 1;

						for(int ty = ty_start; ty <= ty_end; ty++)
						{
							// An int sum holds up to about 32768 samples of 65535, so a very large
							// detail could overflow.
							amout += heightmap_data[tx, ty];
							num++;
						}
					}
					this.heightmap_data[x, y] = (ushort)(amout / num);

				}
			}
		}

		//-------------------------------------------------
		// Smooths An Area Within Radius
		//-------------------------------------------------
		public void smooth_area(int x, int y, int radius)
		{
			smooth_area(x, y, radius, 1);
		}

		/// <summary>
		/// Only cells within a circular brush of the given radius are averaged; the square bounds
		/// are clipped first, then the distance test trims the corners.
		/// </summary>
		public void smooth_area(int x, int y, int radius, int detail)
		{
			Vector2 offset = new Vector2();

			int tx_start = x - radius;
			if (tx_start < 0) tx_start = 0;
			int tx_end = x + radius;
			if (tx_end > this.Width - 1) tx_end = this.Width - 1;

			for(int tx = tx_start; tx <= tx_end; tx++)
			{
				int ty_start = y - radius;
				if (ty_start < 0) ty_start = 0;
				int ty_end = y + radius;
				if (ty_end > this.Height - 1) ty_end = this.Height - 1;

				for(int ty = ty_start; ty <= ty_end; ty++)
				{
					offset.X = tx - x;
					offset.Y = ty - y;

					if (offset.Length() <= radius)
					{
						int amout = 0, num = 0;

						int txx_start = tx - detail;
						if (txx_start < 0) txx_start = 0;
						int txx_end = tx + detail;
						if (txx_end > this.Width - 1) txx_end = this.Width - 1;

						for(int txx = txx_start; txx <= txx_end; txx++)
						{
							int tyy_start = ty - detail;
							if (tyy_start < 0) tyy_start = 0;
							int tyy_end = ty + detail;
							if (tyy_end > this.Height - 1) tyy_end = this.Height - 1;

							for(int tyy = tyy_start; tyy <= tyy_end; tyy++)
							{
								amout += heightmap_data[txx, tyy];
								num++;
							}
						}
						heightmap_data[tx, ty] = (ushort)(amout / num);
					}
				}
			}
		}


		//----------------------------------------------
		// Sharpens An Area By 'ammount' And With Radius
		// If 'shmooth' is true, then smoothing is done 
		// after sharpening to inhibit noise
		//----------------------------------------------
		public void sharpen_area(int x, int y, ushort ammount, int radius, bool smooth)
		{
			// The area is stretched upward in proportion to each cell's position between the local
			// min and max: the min gains nothing and the max gains the full amount. With min 100,
			// max 300 and amount 50, a cell at 200 becomes 225.
			Vector2 offset = new Vector2();

			ushort max = 0, min = ushort.MaxValue;

			int tx_start = x - radius;
			if (tx_start < 0) tx_start = 0;
			int tx_end = x + radius;
			if (tx_end > this.Width - 1) tx_end = this.Width - 1;
			int ty_start = y - radius;
			if (ty_start < 0) ty_start = 0;
			int ty_end = y + radius;
			if (ty_end > this.Height - 1) ty_end = this.Height - 1;

			for(int tx = tx_start; tx <= tx_end; tx++)
			{
				for(int ty = ty_start; ty <= ty_end; ty++)
				{
					offset.X = tx - x;
					offset.Y = ty - y;

					if (offset.Length() <= radius)
					{
						if (heightmap_data[tx,ty] > max) max = heightmap_data[tx,ty];
						if (heightmap_data[tx,ty] < min) min = heightmap_data[tx,ty];
					}
				}
			}

			// max is never below min here unless no cell was visited, such as a negative radius;
			// then the wrap is guarded by the diff > 0 test only by luck of the start values.
			ushort diff = (ushort)(max - min);

			if (diff > 0)
			{
				for(int tx = tx_start; tx <= tx_end; tx++)
				{
					for(int ty = ty_start; ty <= ty_end; ty++)
					{
						offset.X = tx - x;
						offset.Y = ty - y;
                        
						if (offset.Length() <= radius)
						{
							float fraction = (float)(heightmap_data[tx, ty] - min) / (float)(diff);
                            
							int h = (int)(heightmap_data[tx, ty] + fraction * ammount);
							// Raising cells can pass the 16-bit range, so the result is clamped to
							// 65535 before storing.
							if (h > ushort.MaxValue) h = ushort.MaxValue;
							heightmap_data[tx, ty] = (ushort)h;
						}
					}
				}
			}

			if (smooth)
			{
				// The smoothing radius is 2 larger than the brush so the raised rim blends into
				// the ground around it.
				smooth_area(x, y, radius+2);
			}
		}

		//----------------------------------------------
		// Sharpens All By 'ammount'
		// If 'shmooth' is true, then smoothing is done 
		// after sharpening to inhibit noise
		//----------------------------------------------
		public void sharpen_all(ushort ammount, bool smooth)
		{
			// This is the same proportional stretch as sharpen_area, using the min and max of the
			// whole map. A flat map has diff 0 and stays unchanged.
			ushort max = 0, min = ushort.MaxValue;
			for(int x = 0; x < this.Width; x++)
			{
				for(int y = 0; y < this.Height; y++)
				{
					if (heightmap_data[x,y] > max) max = heightmap_data[x,y];
					if (heightmap_data[x,y] < min) min = heightmap_data[x,y];
				}
			}

			ushort diff = (ushort)(max - min);

			if (diff > 0)
			{
				for(int x = 0; x < this.Width; x++)
				{
					for(int y = 0; y < this.Height; y++)
					{
						float fraction = (float)(heightmap_data[x, y] - min) / (float)(diff);

						int h = (int)(heightmap_data[x, y] + fraction * ammount);
						if (h > ushort.MaxValue) h = ushort.MaxValue;
						heightmap_data[x, y] = (ushort)h;
					}
				}
			}

			if (smooth)
			{
				smooth_all();
			}
		}

		//---------------------
		// Flatten The Terrain
		//---------------------
		public void flatten_all(ushort height)
		{
			for(int x = 0; x < this.Width; x++)
			{
				for(int y = 0; y < this.Height; y++)
				{
					heightmap_data[x, y] = height;
				}
			}
		}

		//--------------------
		// Flatten Local Area
		//--------------------
		public void flatten_area(int x, int y, int radius, bool smooth)
		{
			Vector2 offset = new Vector2();

			// The centre uses the indexer's 1-based x mapping, but the fill and the smoothing then
			// use the converted 0-based x. The centre's current height is sampled before any cell
			// is written.
			x = (x-1) % this.Width;
			if (x > heightmap_width - 1)
			{
				x = heightmap_width - 1;
			}
			else if (x < 0)
			{
				x = 0;
			}

			if (y > heightmap_height - 1)
			{
				y = heightmap_height - 1;
			}
			else if (y < 0)
			{
				y = 0;
			}

			ushort height;
			height = heightmap_data[x, y];

			int tx_start = x - radius;
			if (tx_start < 0) tx_start = 0;
			int tx_end = x + radius;
			if (tx_end > this.Width - 1) tx_end = this.Width - 1;
			int ty_start = y - radius;
			if (ty_start < 0) ty_start = 0;
			int ty_end = y + radius;
			if (ty_end > this.Height - 1) ty_end = this.Height - 1;

			for(int tx = tx_start; tx <= tx_end; tx++)
			{
				for(int ty = ty_start; ty <= ty_end; ty++)
				{
					offset.X = tx - x;
					offset.Y = ty - y;

					if (offset.Length() <= radius)
					{
						heightmap_data[tx, ty] = height;
					}
				}
			}

			if (smooth)
			{
				smooth_area(x, y, radius+2);
			}

		}

		//----------------------------------------------------------
		// Returns The Distance Between Two Points Via Formula D = Sqrt( (x1-x2)^2 + (y1-y2)^2 )
		//----------------------------------------------------------
		private float distance_between_points(float x1, float y1, float x2, float y2)
		{
			float dx, dy;

			dx = x2 - x1;
			dy = y2 - y1;

			return (float)(Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2)));
		}

		//--------------------
		// Gradient Terrain
		//--------------------
		public void gradient_terrain(int x1, int y1, int x2, int y2, int radius, bool smooth)
		{
			// The rectangle between the two points, widened by radius/2 on a near-vertical or
			// near-horizontal stroke, gets heights falling linearly from the higher endpoint to
			// the lower.
			Vector2 offset;

			int x_min, x_max, y_min, y_max;
			if (x1 < x2)
			{
				x_min = x1;
				x_max = x2;
			}
			else
			{
				x_min = x2;
				x_max = x1;
			}
			
			if (y1 < y2)
			{
				y_min = y1;
				y_max = y2;
			}
			else
			{
				y_min = y2;
				y_max = y1;
			}

			if (Math.Abs(x1 - x2) <= radius / 2)
			{
				x_min -= radius / 2;
				x_max += radius / 2;
			}
			else if (Math.Abs(y1 - y2) <= radius / 2)
			{
				y_min -= radius / 2;
				y_max += radius / 2;
			}

			// lock to inside the screen
			if (x_min < 0) x_min = 0;
			if (y_min < 0) y_min = 0;
			if (x_max > this.heightmap_width-1) x_max = this.heightmap_width-1;
			if (y_max > this.heightmap_height-1) y_max = this.heightmap_height-1;

			int height;
			int x_start, y_start;
			int x_end, y_end;
			int height_difference;
			// The endpoints index the array directly with no clamping, so both must already lie
			// inside the map.
			if (this.heightmap_data[x1, y1] > this.heightmap_data[x2, y2])
			{
				x_start = x1; y_start = y1;
				x_end = x2; y_end = y2;

				height = this.heightmap_data[x1, y1];
				height_difference = this.heightmap_data[x1, y1] - this.heightmap_data[x2, y2];
			}
			else
			{
				x_start = x2; y_start = y2;
				x_end = x1; y_end = y1;

				height = this.heightmap_data[x2, y2];
				height_difference = this.heightmap_data[x2, y2] - this.heightmap_data[x1, y1];
			}

			Vector2 linetrace = new Vector2(x_start, y_start);
			// The falloff is distance from the higher endpoint divided by the stroke length. A
			// stroke of length 10 from 1000 to 500 gives 750 five cells away. A zero-length stroke
			// has no falloff and changes nothing.
			float change_distance = (new Vector2(x_start - x_end, y_start - y_end)).Length();
			if (change_distance == 0) return;
			float slope;

			if (x_start - x_end == 0 || y_start - y_end == 0)
			{
				slope = 0;
			}
			else
			{
				slope = ((float)(y_start-y_end) / (float)(x_start-x_end));
			}

			for(int x = x_min; x <= x_max; x++)
			{
				if (slope > 0)
				{
					linetrace.X = linetrace.X + 1;
					linetrace.Y = linetrace.Y + slope;
				}
				else if (slope < 0)
				{
					linetrace.X = linetrace.X + 1;
					linetrace.Y = linetrace.Y + slope;
				}
				else
				{
					linetrace.X = linetrace.X + 1;
				}

				for(int y = y_min; y <= y_max; y++)
				{
					// When the slope is zero every cell in the rectangle is written, not just the
					// cells near the traced line.
					if (distance_between_points(x, y, linetrace.X, linetrace.Y) <= radius || slope == 0)
					{
						offset.X = x_start - x;
						offset.Y = y_start - y;
						// new_height is clamped because cells past the lower endpoint would go below 0, and
						// the ushort store would wrap.
						int new_height = (int)(height - (offset.Length() / change_distance * height_difference));

						if (new_height < 0)
						{
							new_height = 0;
						}
						else if (new_height > ushort.MaxValue)
						{
							new_height = ushort.MaxValue;
						}
						
						this.heightmap_data[x, y] = (ushort)new_height;
					}
				}
			}

			if (smooth)
			{
				smooth_area((x_min + x_max) / 2, (y_min + y_max) / 2, (int)distance_between_points(x_min, y_min, x_max, y_max) / 2 + 2);
			}
		}

		//------------------------
		// Set Height Of Local Area
		//------------------------
		public void set_height(int x, int y, ushort height, int radius, bool smooth)
		{
			Vector2 offset = new Vector2();

			// This maps the centre the same way as flatten_area, then writes a fixed height into
			// the circular brush.
			x = (x-1) % this.Width;
			if (x > heightmap_width - 1)
			{
				x = heightmap_width - 1;
			}
			else if (x < 0)
			{
				x = 0;
			}

			if (y > heightmap_height - 1)
			{
				y = heightmap_height - 1;
			}
			else if (y < 0)
			{
				y = 0;
			}

			int tx_start = x - radius;
			if (tx_start < 0) tx_start = 0;
			int tx_end = x + radius;
			if (tx_end > this.Width - 1) tx_end = this.Width - 1;
			int ty_start = y - radius;
			if (ty_start < 0) ty_start = 0;
			int ty_end = y + radius;
			if (ty_end > this.Height - 1) ty_end = this.Height - 1;

			for(int tx = tx_start; tx <= tx_end; tx++)
			{
				for(int ty = ty_start; ty <= ty_end; ty++)
				{
					offset.X = tx - x;
					offset.Y = ty - y;

					if (offset.Length() <= radius)
					{
						heightmap_data[tx, ty] = height;
					}
				}
			}

			if (smooth)
			{
				smooth_area(x, y, radius+2);
			}
		}

		//------------------------------------------
		// Raise, Lower And Roughen Local Area
		//------------------------------------------
		public void increase_area(int x, int y, ushort amount, int radius, bool smooth)
		{
			change_area(x, y, amount, radius, false, smooth);
		}

		public void decrease_area(int x, int y, ushort amount, int radius, bool smooth)
		{
			change_area(x, y, -amount, radius, false, smooth);
		}

		public void roughen_area(int x, int y, ushort amount, int radius, bool smooth)
		{
			change_area(x, y, amount, radius, true, smooth);
		}

		/// <summary>
		/// Adds amount to each cell within the circle of radius, or with rough a random offset
		/// within plus or minus amount. The amount is scaled by falloff_factor with the distance d
		/// from the centre: Linear by 1 - d/radius, Quadratic by 1 - (d/radius)^2. The centre maps
		/// x as set_height does.
		/// </summary>
		private void change_area(int x, int y, int amount, int radius, bool rough, bool smooth)
		{
			Vector2 offset = new Vector2();

			x = (x-1) % this.Width;
			if (x > heightmap_width - 1)
			{
				x = heightmap_width - 1;
			}
			else if (x < 0)
			{
				x = 0;
			}

			if (y > heightmap_height - 1)
			{
				y = heightmap_height - 1;
			}
			else if (y < 0)
			{
				y = 0;
			}

			int tx_start = x - radius;
			if (tx_start < 0) tx_start = 0;
			int tx_end = x + radius;
			if (tx_end > this.Width - 1) tx_end = this.Width - 1;
			int ty_start = y - radius;
			if (ty_start < 0) ty_start = 0;
			int ty_end = y + radius;
			if (ty_end > this.Height - 1) ty_end = this.Height - 1;

			for(int tx = tx_start; tx <= tx_end; tx++)
			{
				for(int ty = ty_start; ty <= ty_end; ty++)
				{
					offset.X = tx - x;
					offset.Y = ty - y;

					float d = offset.Length();
					if (d <= radius)
					{
						float falloff = 1.0f;
						if (falloff_factor == FalloffFactor.Linear)
						{
							falloff = 1 - d / radius;
						}
						else if (falloff_factor == FalloffFactor.Quadratic)
						{
							falloff = 1 - (d / radius) * (d / radius);
						}

						int change = (int)(amount * falloff);
						if (rough)
						{
							change = random.Next(-change, change + 1);
						}
						heightmap_data[tx, ty] = clamp_height(heightmap_data[tx, ty] + change);
					}
				}
			}

			if (smooth)
			{
				smooth_area(x, y, radius+2);
			}
		}

		//------------------------------------------
		// Raise, Lower And Roughen The Terrain
		//------------------------------------------
		public void increase_all(ushort amount)
		{
			change_all(amount, false);
		}

		public void decrease_all(ushort amount)
		{
			change_all(-amount, false);
		}

		public void roughen_all(ushort amount, bool smooth)
		{
			change_all(amount, true);

			if (smooth)
			{
				smooth_all();
			}
		}

		/// <summary>
		/// Adds amount to every cell, or with rough a random offset within plus or minus amount.
		/// </summary>
		private void change_all(int amount, bool rough)
		{
			for(int x = 0; x < this.Width; x++)
			{
				for(int y = 0; y < this.Height; y++)
				{
					int change = amount;
					if (rough)
					{
						change = random.Next(-amount, amount + 1);
					}
					heightmap_data[x, y] = clamp_height(heightmap_data[x, y] + change);
				}
			}
		}

		private ushort clamp_height(int height)
		{
			if (height < 0) height = 0;
			if (height > ushort.MaxValue) height = ushort.MaxValue;
			return (ushort)height;
		}

		//---------------------------
		// Fractal Terrain
		//---------------------------
		/// <summary>
		/// Replaces the terrain with a diamond-square surface whose heights span height_factor
		/// percent of the 16-bit range from 0. Each finer level is displaced by hilliness_factor
		/// percent of the one before: 0 leaves the map flat at 0, 100 makes it very pointy. The
		/// surface is built on the smallest grid of 2^n+1 cells a side that covers the map, and the
		/// map takes its top left corner.
		/// </summary>
		public void fractal_all(int height_factor, int hilliness_factor, bool smooth)
		{
			int size = 1;
			while (size < heightmap_width - 1 || size < heightmap_height - 1) size *= 2;

			double[,] grid = new double[size + 1, size + 1];
			double roughness = hilliness_factor / 100.0;
			double scale = roughness;

			grid[0, 0] = scale * (random.NextDouble() * 2 - 1);
			grid[size, 0] = scale * (random.NextDouble() * 2 - 1);
			grid[0, size] = scale * (random.NextDouble() * 2 - 1);
			grid[size, size] = scale * (random.NextDouble() * 2 - 1);

			for(int step = size; step > 1; step /= 2)
			{
				int half = step / 2;
				scale *= roughness;

				// diamond step: the centre of each square gets the mean of its corners
				for(int x = half; x < size; x += step)
				{
					for(int y = half; y < size; y += step)
					{
						grid[x, y] = (grid[x-half, y-half] + grid[x+half, y-half] + grid[x-half, y+half] + grid[x+half, y+half]) / 4
							+ scale * (random.NextDouble() * 2 - 1);
					}
				}

				// square step: the middle of each edge gets the mean of its neighbours in the grid
				for(int x = 0; x <= size; x += half)
				{
					for(int y = (x + half) % step; y <= size; y += step)
					{
						double sum = 0;
						int num = 0;
						if (x >= half) { sum += grid[x-half, y]; num++; }
						if (x + half <= size) { sum += grid[x+half, y]; num++; }
						if (y >= half) { sum += grid[x, y-half]; num++; }
						if (y + half <= size) { sum += grid[x, y+half]; num++; }
						grid[x, y] = sum / num + scale * (random.NextDouble() * 2 - 1);
					}
				}
			}

			double min = double.MaxValue, max = double.MinValue;
			for(int x = 0; x < heightmap_width; x++)
			{
				for(int y = 0; y < heightmap_height; y++)
				{
					if (grid[x, y] < min) min = grid[x, y];
					if (grid[x, y] > max) max = grid[x, y];
				}
			}

			// a flat surface has no range to stretch and stays at 0
			double range = max - min;
			if (range == 0) range = 1;
			double span = 65535.0 * height_factor / 100;

			for(int x = 0; x < heightmap_width; x++)
			{
				for(int y = 0; y < heightmap_height; y++)
				{
					heightmap_data[x, y] = clamp_height((int)Math.Round((grid[x, y] - min) / range * span));
				}
			}

			if (smooth)
			{
				smooth_all();
			}
		}

		//--------------------------
		// Adding and Removing Objects
		//--------------------------
		public void AddObject(ObjectMode mode, System.Collections.Hashtable info)
		{
			// add the object to the in-memory database
			if (mode == ObjectMode.Static)
			{
				static_objects.AddObject(info);
			}
			else if (mode == ObjectMode.Spawn) 
			{
				object_objects.AddObject(info);
			}
			else if (mode == ObjectMode.Soldier)
			{
				spawn_objects.AddObject(info);
			}
			else if (mode == ObjectMode.Control)
			{
				control_objects.AddObject(info);
			}
		}

		public void RemoveObject(ObjectMode mode, int object_id)
		{
			// remove the object from the in-memory database
			if (mode == ObjectMode.Static)
			{
				static_objects.RemoveObject(object_id);
			}
			else if (mode == ObjectMode.Spawn) 
			{
				object_objects.RemoveObject(object_id);
			}
			else if (mode == ObjectMode.Soldier)
			{
				spawn_objects.RemoveObject(object_id);
			}
			else if (mode == ObjectMode.Control)
			{
				control_objects.RemoveObject(object_id);
			}
		}

		/// <summary>
		/// x, y and z are offsets added to the stored absolutePosition. x and z are kept within
		/// 0..WorldSize and y within ±512*yScale; at yScale 1.0 that is -512..512. An exceeded
		/// bound snaps to the bound.
		/// </summary>
		public void MoveObject(ObjectMode mode, int object_id, float x, float y, float z)
		{
			System.Collections.Hashtable obj = new Hashtable();
			if (mode == ObjectMode.Static)
			{
				obj = static_objects[object_id];
			}
			else if (mode == ObjectMode.Spawn) 
			{
				obj = object_objects[object_id];
			}
			else if (mode == ObjectMode.Soldier)
			{
				obj = spawn_objects[object_id];
			}
			else if (mode == ObjectMode.Control)
			{
				obj = control_objects[object_id];
			}

			// get the absolutePosition
			Vector3 abs_pos = (Vector3) obj["absolutePosition"];

			// stay inside the map along the x and z axis
			if (x + abs_pos.X > this.WorldSize)
			{
				x = this.WorldSize;
			}
			else if (x + abs_pos.X < 0)
			{
				x = 0;
			}
			else
			{
				x = x + abs_pos.X;
			}

			// stay inside the map along the y axis
			if (y + abs_pos.Y > 512.0 * this.yScale)
			{
				y = (float)(512.0 * this.yScale);
			}
			else if (y + abs_pos.Y < -512 * this.yScale)
			{
				y = (float)(-512.0 * this.yScale);
			}
			else
			{
				y = y + abs_pos.Y;
			}

			if (z + abs_pos.Z > this.WorldSize)
			{
				z = this.WorldSize;
			}
			else if (z + abs_pos.Z < 0)
			{
				z = 0;
			}
			else
			{
				z = z + abs_pos.Z;
			}

			// update the object in the in-memory database
			if (mode == ObjectMode.Static)
			{
				static_objects.SetObjectPosition(object_id, x, y, z);
			}
			else if (mode == ObjectMode.Spawn) 
			{
				object_objects.SetObjectPosition(object_id, x, y, z);
			}
			else if (mode == ObjectMode.Soldier)
			{
				spawn_objects.SetObjectPosition(object_id, x, y, z);
			}
			else if (mode == ObjectMode.Control)
			{
				control_objects.SetObjectPosition(object_id, x, y, z);
			}
		}

		public void RotateObject(ObjectMode mode, int object_id, float yaw, float pitch, float roll)
		{
			System.Collections.Hashtable obj = new Hashtable();
			if (mode == ObjectMode.Static)
			{
				obj = static_objects[object_id];
			}
			else if (mode == ObjectMode.Spawn) 
			{
				obj = object_objects[object_id];
			}
			else if (mode == ObjectMode.Soldier)
			{
				obj = spawn_objects[object_id];
			}
			else if (mode == ObjectMode.Control)
			{
				obj = control_objects[object_id];
			}

			// get the rotation
			Vector3 rotation = (Vector3) obj["rotation"];
			yaw += rotation.X;
			pitch += rotation.Y;
			roll += rotation.Z;

			// modulus into the range 0-359
			yaw %= 360;
			pitch %= 360;
			roll %= 360;

			// update the object in the in-memory database
			if (mode == ObjectMode.Static)
			{
				static_objects.SetObjectRotation(object_id, yaw, pitch, roll);
			}
			else if (mode == ObjectMode.Spawn) 
			{
				object_objects.SetObjectRotation(object_id, yaw, pitch, roll);
			}
			else if (mode == ObjectMode.Soldier)
			{
				spawn_objects.SetObjectRotation(object_id, yaw, pitch, roll);
			}
			else if (mode == ObjectMode.Control)
			{
				control_objects.SetObjectRotation(object_id, yaw, pitch, roll);
			}
		}

		public void ScaleObject(ObjectMode mode, int object_id, float x, float y, float z)
		{
			System.Collections.Hashtable obj = new Hashtable();
			if (mode == ObjectMode.Static)
			{
				obj = static_objects[object_id];
			}
			else if (mode == ObjectMode.Spawn) 
			{
				obj = object_objects[object_id];
			}
			else if (mode == ObjectMode.Soldier)
			{
				obj = spawn_objects[object_id];
			}
			else if (mode == ObjectMode.Control)
			{
				obj = control_objects[object_id];
			}

			// get the geometry.scale
			Vector3 geometry_scale = (Vector3) obj["geometry.scale"];
			// Deltas are added to the current scale, then each axis is clamped to 0.1..16. Only
			// static objects get the new scale stored.
			x = x + geometry_scale.X;
			y = y + geometry_scale.Y;
			z = z + geometry_scale.Z;

			if (x > 16)
			{
				x = 16;
			}
			else if (x < 0.1f)
			{
				x = 0.1f;
			}
			if (y > 16)
			{
				y = 16;
			}
			else if (y < 0.1f)
			{
				y = 0.1f;
			}
			if (z > 16)
			{
				z = 16;
			}
			else if (z < 0.1f)
			{
				z = 0.1f;
			}

			// update the object in the in-memory database
			if (mode == ObjectMode.Static)
			{
				static_objects.SetObjectScale(object_id, x, y, z);
			}
		}
	}
}
