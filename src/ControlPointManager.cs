/*
 * Builds two lists of control-point tables: templates parsed from the template file, and
 * placements taken from the objects of the main file. The constructor reads the template file line
 * by line. It groups each "ObjectTemplate.create" line and the property lines after it into one
 * Hashtable, and passes each finished group to AddControlPointTemplate, which fills in missing
 * keys with defaults. It then reads the main file through ObjectsFile and keeps each object's
 * table as a placement. The indexer and num_objects reach only the template list, while Clone
 * copies both lists.
 */
using System;
using System.Collections;
using System.IO;

namespace HeightmapEditor
{
	public class ControlPointManager : System.ICloneable
	{
		/// <summary>
		/// Kept as given to the constructor and carried over by Clone.
		/// </summary>
		private string  main_filename, template_filename;
		/// <summary>
		/// One Hashtable per template, in file order, each completed with defaults by
		/// AddControlPointTemplate.
		/// </summary>
		private ArrayList control_points = new ArrayList();
		/// <summary>
		/// One Hashtable per object of the main file, stored as received.
		/// </summary>
		private ArrayList placement      = new ArrayList();

		/// <summary>
		/// Only the upper bound is checked: an index at or past the template count gives null on
		/// get and leaves the list unchanged on set.
		/// </summary>
		public Hashtable this[int index]
		{
			get { if (index < control_points.Count) { return (Hashtable)control_points[index]; } return null; }
			set { if (index < control_points.Count) { control_points[index] = value; } }
		}

		/// <summary>
		/// Leaves both lists empty and both filenames null; Clone uses it before filling in the
		/// copy.
		/// </summary>
		public ControlPointManager() {}

		public ControlPointManager(string main_filename, string template_filename)
		{
			this.main_filename     = main_filename;
			this.template_filename = template_filename;

			// Templates are read before placements. The StreamReader is created outside the
			// per-line try, so an unreadable template file throws out of the constructor.
			LoadTemplateFile(template_filename);
			LoadMainFile(main_filename);
		}

		public object Clone()
		{
			ControlPointManager control_point_manager = new ControlPointManager();

			control_point_manager.main_filename     = main_filename;
			control_point_manager.template_filename = template_filename;
			foreach(Hashtable control_point in control_points)
			{
				// Hashtable.Clone is shallow: the copy gets new tables, but the values in them are
				// the same objects as in the original.
				control_point_manager.control_points.Add(control_point.Clone());
			}
			foreach(Hashtable cp_placement in placement)
			{
				control_point_manager.placement.Add(cp_placement.Clone());
			}

			return control_point_manager;
		}

		/// <summary>
		/// Counts templates only; placements are not included.
		/// </summary>
		public int num_objects()
		{
			return control_points.Count;
		}

		private void LoadTemplateFile(string filename)
		{
			StringValueParser	parser = new StringValueParser();
			int					line_num = 1;
			StreamReader template_file = new StreamReader(filename);
			string line;
			Hashtable current_control_point = null;

			// Each line belongs to the open template until the next create line. A line is skipped
			// when its part before the first '.' is not ObjectTemplate (case-insensitive).
			while((line = template_file.ReadLine()) != null)
			{
				// The empty catch drops any line that throws. Examples are a line with no text
				// after the dot, a property line before any create (table still null), a missing
				// argument, or a key already in the table. Hashtable.Add throws on duplicates, so
				// the first value is kept.
				try
				{
					// Splits at the first '.' only, e.g. "ObjectTemplate.radius 30" gives
					// "ObjectTemplate" and "radius 30", then args "radius" and "30".
					string[] parts = line.Split(".".ToCharArray(), 2);

					if(parts[0].ToLower() == "objecttemplate"){
						parts[1] = parts[1].Replace("  ", " ");	// In case anyone was dumb enough to have two spaces someplace in there
						string[] args = parts[1].Split(" ".ToCharArray());

						// The name is the third word (args[2]). The word after "create" is
						// skipped.
						if(args[0].ToLower() == "create")
						{
							// A new create closes the previous template and hands it on; the last
							// one is handed on after the loop.
							if(current_control_point != null){
								AddControlPointTemplate(current_control_point);
							}
							current_control_point = new Hashtable();
							current_control_point.Add("ControlPointName", args[2]);
							// line_num starts at 1 and counts every line read, including dropped
							// ones, so this is the 1-based number of the create line.
							current_control_point.Add("LineNumber", line_num);
						} else if(args[0].ToLower() == "networkableinfo")   {
							current_control_point.Add("networkableInfo", args[1]);
						} else if(args[0].ToLower() == "setcontrolpointname") {
							current_control_point.Add("setControlPointName", args[1]);
						} else if(args[0].ToLower() == "radius")			  {
							current_control_point.Add("radius", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "team")                {
							current_control_point.Add("team", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "spawngroupid")        {
							current_control_point.Add("spawnGroupId", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "objectspawnerid")     {
							current_control_point.Add("objectSpawnerId", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "areavalue")           {
							current_control_point.Add("areaValue", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "timetogetcontrol")    {
							current_control_point.Add("timeToGetControl", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "timetolosecontrol")   {
							current_control_point.Add("timeToLoseControl", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "disableifenemyinsideradius") {
							current_control_point.Add("disableIfEnemyInsideRadius", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "disablewhenlosingcontrol") {
							current_control_point.Add("disableWhenLosingControl", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "losecontrolwhenenemyclose") {
							current_control_point.Add("loseControlWhenEnemyClose", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "losecontrolwhennotclose") {
							current_control_point.Add("loseControlWhenNotClose", parser.ParseInt(args[1]));
						} else if(args[0].ToLower() == "unabletochangeteam")  {
							current_control_point.Add("unableToChangeTeam", parser.ParseInt(args[1]));
						} else {
							// Unknown keywords are kept under their own spelling, with the raw
							// second word as a string value.
							current_control_point.Add(args[0], args[1]); 
						}
					}

				} catch {}
				line_num++;
			}
			if(current_control_point != null){ AddControlPointTemplate(current_control_point); }
			template_file.Close();
		}


		/// <summary>
		/// Hands each "Object.create" block of the main file to AddControlPointPlacement.
		/// </summary>
		private void LoadMainFile(string filename)
		{
			ObjectsFile main_file = new ObjectsFile(filename);
			for(int i = 0; i < main_file.num_objects(); i++)
			{
				// A null entry is refused by AddControlPointPlacement and skipped.
				AddControlPointPlacement(main_file[i]);
			}
		}

		public bool AddControlPointTemplate(Hashtable cp_information)
		{
			if(cp_information != null){
				// Returns false and stores nothing if the table has no ControlPointName.
				if(!cp_information.Contains("ControlPointName")) { return false; }	// We kind of need this

				// Missing keys are written into the caller's own table, which is then stored by
				// reference, so later changes to it show in the list. spawnGroupId and
				// objectSpawnerId get no default and exist only if given.
				if(!cp_information.Contains("networkableInfo"))             { cp_information["networkableInfo"]             = "ControlPointInfo";               } 
				// Defaults to the same value as ControlPointName.
				if(!cp_information.Contains("setControlPointName"))         { cp_information["setControlPointName"]         = cp_information["ControlPointName"]; }
				if(!cp_information.Contains("radius"))                      { cp_information["radius"]                      = 50;               } 
				if(!cp_information.Contains("team"))                        { cp_information["team"]                        = 0;      } 
				if(!cp_information.Contains("areaValue"))                   { cp_information["areaValue"]                   = 0;             } 
				if(!cp_information.Contains("timeToGetControl"))            { cp_information["timeToGetControl"]            = 10;           } 
				if(!cp_information.Contains("timeToLoseControl"))           { cp_information["timeToLoseControl"]           = 10;           } 
				if(!cp_information.Contains("disableIfEnemyInsideRadius"))  { cp_information["disableIfEnemyInsideRadius"]  = 0; } 
				if(!cp_information.Contains("disableWhenLosingControl"))    { cp_information["disableWhenLosingControl"]    = 0;  } 
				if(!cp_information.Contains("loseControlWhenEnemyClose"))   { cp_information["loseControlWhenEnemyClose"]   = 1; } 
				if(!cp_information.Contains("loseControlWhenNotClose"))     { cp_information["loseControlWhenNotClose"]     = 0;   } 
				if(!cp_information.Contains("unableToChangeTeam"))          { cp_information["unableToChangeTeam"]          = 0; } 
				control_points.Add(cp_information);
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Keeps the placement and returns true, or returns false for a null table.
		/// </summary>
		public bool AddControlPointPlacement(Hashtable cp_information)
		{
			if(cp_information != null){
				placement.Add(cp_information);
				return true;
			} else {
				return false;
			}
		}
	}
}
