using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills the Text on this object from the "credits" text resource; leaves it as is if either is
/// missing.
/// </summary>
public class Seed18Credits : MonoBehaviour {

    UnityEngine.UI.Text creditsText;

    // Use this for initialization
    void Start () {

        creditsText = this.GetComponent<UnityEngine.UI.Text>();

        if(creditsText != null)
        {
            TextAsset asset = Resources.Load<TextAsset>("credits");
            if (asset != null)
            {
                creditsText.text = asset.text;
            }
        }

    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
