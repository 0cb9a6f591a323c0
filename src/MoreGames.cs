using UnityEngine;

public class MoreGames : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Opens a store search on tap or click. Application.OpenURL hands the link to the platform.
    /// </summary>
    void OnMouseDown()
    {
        string url = "market://search?q=pub:Example%20Games%20Ltd.";
        Application.OpenURL(url);
    }
}
