/*
 * In Awake, loads every sprite under each resource path in atlasFiles and indexes them first by
 * path and then by sprite name. getSprite looks sprites up in this two-level table and returns
 * null for an unknown path or name.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteAtlasLoader : MonoBehaviour
{
	public string[] atlasFiles;

	private Dictionary<string, Dictionary<string, Sprite>> dictAtlas;

	private static SpriteAtlasLoader _instance = null;
	public static SpriteAtlasLoader Instance
	{
		get { return _instance; }
		private set { ; }
	}

	private void Awake()
	{
		if (SpriteAtlasLoader._instance == null)
		{
			DontDestroyOnLoad(this.gameObject);
			SpriteAtlasLoader._instance = this;

			dictAtlas = new Dictionary<string, Dictionary<string, Sprite>>();

			if (atlasFiles != null)
			{
				for (int i = 0; i < atlasFiles.Length; ++i)
				{
					LoadSprites(atlasFiles[i]);
				}
			}
		}
		else
		if (SpriteAtlasLoader._instance != this)
		{
			Destroy(this.gameObject);
		}
	}
	
	void Update ()
	{
	
	}

	public Sprite getSprite(string path, string file)
	{
		if (!dictAtlas.ContainsKey(path))
		{
			return null;
		}

		if (!dictAtlas[path].ContainsKey(file))
		{
			return null;
		}

		return dictAtlas[path][file];
	}

	private void LoadSprites(string path)
	{
		Sprite[] sprites = Resources.LoadAll<Sprite>(path);
		// A path that yields no sprites is logged and not added, so getSprite returns null for it.
		if (sprites == null || sprites.Length == 0)
		{
			Debug.LogError("Cannot load " + path);
			return;
		}

		Dictionary<string, Sprite> dictSprites = new Dictionary<string, Sprite>();
		for (int i = 0; i < sprites.Length; ++i)
		{
			// Add throws on a repeated key, so sprite names must be unique within a path and paths
			// must be unique in atlasFiles.
			dictSprites.Add(sprites[i].name, sprites[i]);
		}

		dictAtlas.Add(path, dictSprites);
	}

}
