/*
 * Checks each frame whether this object lies inside the gameplay camera's view, with 5% margins at
 * the top and bottom. It tells the root ControlPieces only when that state flips.
 */
using UnityEngine;
using DigitalRuby.Tween;

public class UnitBackground : MonoBehaviour {

    public bool IsVisible = false;

	// Update is called once per frame
	void Update () {

        Vector3 result = CameraManager.Instance.GameplayCamera.WorldToViewportPoint(this.transform.position);
        // For example, a viewport y of 0.97 counts as hidden and 0.5 as visible, while x uses the
        // full 0 to 1 range.
        if (result.x > 1.0f || result.x < 0.0f || result.y > 0.95f || result.y < 0.05f)
        {
            if (IsVisible)
            {
                IsVisible = false;
                ControlPieces control = this.transform.root.GetComponent<ControlPieces>();
                if(control != null)
                {
                    control.UpdateVisibility();
                }
            }
        }
        else
        {
            if (!IsVisible)
            {
                IsVisible = true;
                ControlPieces control = this.transform.root.GetComponent<ControlPieces>();
                if (control != null)
                {
                    control.UpdateVisibility();
                }
            }
        }
    }
}
