// Stand-in for Unity's Resources: assets are read from the Resources folder beside the assembly
// (.txt/.json give a TextAsset, .png a Sprite, .wav an AudioClip, .ttf a Font, each named by its
// file), and prefabs are the factories that the host registers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}
	public class Sprite : Object { }
	public class AudioClip : Object { }
	public class Font : Object { }

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> s_kinds = new Dictionary<string, Type> {
			{ ".txt", typeof(TextAsset) }, { ".json", typeof(TextAsset) }, { ".png", typeof(Sprite) },
			{ ".wav", typeof(AudioClip) }, { ".ttf", typeof(Font) } };

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		/// <summary>For the host: Load(path) gives a prefab whose copies the factory builds.</summary>
		public static void RegisterPrefab(string path, Func<GameObject> factory)
		{
			s_prefabs[path] = new GameObject(path.Split('/').Last(), factory);
		}

		public static T Load<T>(string path) where T : Object
		{
			GameObject prefab;
			if (s_prefabs.TryGetValue(path, out prefab))
				return prefab as T;
			if (string.IsNullOrEmpty(path))
				return null;
			string dir = Path.GetDirectoryName(Path.Combine(Root, path));
			if (!Directory.Exists(dir))
				return null;
			string name = Path.GetFileName(path);
			return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f)
				.Select(LoadFile).OfType<T>().FirstOrDefault();
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			string dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir))
				return new T[0];
			return Directory.GetFiles(dir).OrderBy(f => f).Select(LoadFile).OfType<T>().ToArray();
		}

		static Object LoadFile(string file)
		{
			Object asset;
			Type kind;
			if (s_loaded.TryGetValue(file, out asset) || !s_kinds.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out kind))
				return asset;
			asset = (Object)Activator.CreateInstance(kind);
			asset.name = Path.GetFileNameWithoutExtension(file);
			if (asset is TextAsset)
				((TextAsset)asset).text = File.ReadAllText(file);
			s_loaded[file] = asset;
			return asset;
		}
	}
}
