/*
 * Caches Direct3D textures loaded from files under a base directory, keyed by the filename exactly
 * as passed in. LoadTexture adds an entry only when the file exists and the name is not yet
 * cached. The indexer returns null for a null or unknown name, and the purge methods dispose each
 * texture before removing its entry.
 */
using System;
using System.Collections;
using System.IO;

using Microsoft.DirectX.Direct3D;

namespace HeightmapEditor
{
	/// <summary>
	/// Summary description for TextureManager.
	/// </summary>
	public class TextureManager
	{
		private Device rendering_device = null;

		private Hashtable resources = new Hashtable();
		private string base_directory = "";

		public TextureManager(Device rendering_device, string base_directory)
		{
			this.rendering_device = rendering_device;
			this.base_directory = base_directory;
		}

		public bool Contains(string filename) {
			if(resources.Contains(filename)) {
				return true;
			}
			return false;
		}

		public bool LoadTexture(string filename) {
			// Returns false both when the file is missing and when the name is already cached, so
			// false does not mean the texture is unavailable.
			if(File.Exists(base_directory + "\\" + filename) == false) {
				return false;
			}
			if(resources.Contains(filename) == false) {
				// We have to load the file
				Texture texture = TextureLoader.FromFile(rendering_device, base_directory + "\\" + filename);
				resources.Add(filename, texture);
				return true;
			}
			return false;
		}

		public void PurgeTexture(string filename) {
			if(resources.Contains(filename)) {
				Texture t = (Texture)resources[filename];
				t.Dispose();
				t = null;
				resources.Remove(filename);
			}
		}

		public void PurgeAllTextures() {
			// Keys are copied into an ArrayList first because PurgeTexture removes entries from
			// the Hashtable, which would invalidate an enumerator over its live Keys.
			foreach(string name in new ArrayList(resources.Keys)) {
				PurgeTexture(name);
			}
		}

		public Texture this[string name] {
			get {
				if(name == null) {
					return null;
				}
				if(resources.Contains(name)) {
					return (Texture)resources[name];
				}
				return null;
			}
		}
	}
}
