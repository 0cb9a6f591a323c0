/*
 * Shows "Build: " plus the buildnum text resource on this object's Text component, leaving the
 * text unchanged when either is missing or empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildNumber : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Text _text = GetComponent<Text>();
        if (_text != null)
        {
            var _buildNumber = Resources.Load<TextAsset>("buildnum");
            if (_buildNumber != null && !string.IsNullOrEmpty(_buildNumber.text))
            {
                _text.text = "Build: " + _buildNumber.text;
            }
        }

    }
}
