/*
 * Holds the key-to-text table for a single locale, loaded from a JSON resource whose name is built
 * from the locale id. The first instance survives scene loads and loads en-us in Awake, while any
 * later copy destroys itself. A load replaces the table and currentLoc only when the file parses
 * to a non-empty dictionary, so a failed load keeps the previous locale.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizeManager : MonoBehaviour
{
	private static LocalizeManager _instance = null;
	public static LocalizeManager Instance
	{
		get { return _instance; }
		private set { ; }
	}

	private void Awake()
	{
		if (LocalizeManager._instance == null)
		{
			DontDestroyOnLoad(this.gameObject);
			LocalizeManager._instance = this;

			this.LoadLocFile("en-us");
		}
		else
		if (LocalizeManager._instance != this)
		{
			Destroy(this.gameObject);
		}
	}
	
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	private string currentLoc;
	public bool LoadLocFile(string locId)
	{
		if (string.IsNullOrEmpty(locId))
		{
			return false;
		}

		string localeid = locId.ToLower();
		// Because the id is lowercased first, asking for "EN-US" while en-us is loaded returns
		// true without reloading.
		if (!string.IsNullOrEmpty(currentLoc) && currentLoc == localeid)
		{
			Debug.Log("No need to load locale!");
			return true;
		}

		TextAsset asset = Resources.Load<TextAsset>("Localization/arithloc_" + localeid);
		if (asset != null && !string.IsNullOrEmpty(asset.text))
		{
			try
			{
				// Parse errors fall into the empty catch below and are reported as false.
				Dictionary<string, string> objLocalizeList = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
				if (objLocalizeList.Count > 0)
				{
					dictLocalizedText = objLocalizeList;
					currentLoc = localeid;

					return true;
				}
			}
			catch
			{				
			}
		}

		return false;
	}

	private Dictionary<string, string> dictLocalizedText;

	public string GetFont(string id)
	{
		if (dictLocalizedText.ContainsKey(id) && !string.IsNullOrEmpty(dictLocalizedText[id]))
		{
			// A font entry is a file name under the Fonts resource folder, and a missing or empty
			// entry gives an empty string.
			return "Fonts/" + dictLocalizedText[id];
		}

		return string.Empty;
	}

	public string GetLocalizedText(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return string.Empty;
		}

		if (dictLocalizedText.ContainsKey(id))
		{
			return dictLocalizedText[id];
		}

		return string.Empty;
	}

	public string GetCurrentLoc()
	{
		return currentLoc;
	}
}
