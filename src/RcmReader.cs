using System;
using System.IO;
using System.Collections;

namespace HeightmapEditor {
	/// <summary>
	/// Read an Rcm file.
	/// </summary>
	// Ain't pretty, but it works...
	public class RcmReader {
		private Hashtable data = new Hashtable(50);

		// Read file contents in
		public RcmReader(string rcm_filename){
			StreamReader read = new StreamReader(rcm_filename);
			string value;
			while((value=read.ReadLine()) != null){
				// Only lines holding " = " after their first character are stored. Blank lines and
				// all other lines are skipped.
				if(value.IndexOf(" = ") > 0 && value.Length > 0){
					string[] values = value.Split(new string[] { " = " }, 2, StringSplitOptions.None);
					SetValue(values[0],values[1]);
				}
			}
			read.Close();
		}

		public string GetValue(string key){
			key = key.ToLower();
			if(data.ContainsKey(key)){
				return (string)data[key];
			}else{
				return null;
			}
		}

		/// <summary>
		/// Keys are lowercased, so lookups ignore case. A repeated key keeps the last value read.
		/// </summary>
		public bool SetValue(string key, string data){
			key = key.ToLower();
			if(this.data.ContainsKey(key)){
				this.data[key] = data;
			}else{
				this.data.Add(key,data);
			}
			return true;
		}
	}
}
