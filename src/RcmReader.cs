/*
 * Loads a text file into a table of key/value strings. Only lines containing " = " with a
 * non-empty key are kept. Keys are lowercased on both store and lookup, so lookups ignore case,
 * and a later duplicate key overwrites an earlier one.
 */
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
			StreamReader reader = new StreamReader(rcm_filename);
			string line;
			while((line=reader.ReadLine()) != null){
				if(line.IndexOf(" = ") > 0 && line.Length > 0){
					// Splits only at the first separator, so "Name = a = b" gives key "name" and
					// value "a = b".
					string[] parts = line.Split(new string[] { " = " }, 2, StringSplitOptions.None);
					SetValue(parts[0],parts[1]);
				}
			}
			reader.Close();
		}

		public string GetValue(string key){
			key = key.ToLower();
			if(data.ContainsKey(key)){
				return (string)data[key];
			}else{
				return null;
			}
		}

		public bool SetValue(string key, string value){
			key = key.ToLower();
			if(data.ContainsKey(key)){
				data[key] = value;
			}else{
				data.Add(key,value);
			}
			return true;
		}
	}
}
