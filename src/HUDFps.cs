using UnityEngine;

using UnityEngine.UI;

public class HUDFps : MonoBehaviour
{
	// Attach this to a GUIText to make a frames/second indicator.
	//
	// It calculates frames/second over each updateInterval,
	// so the display does not keep changing wildly.
	//
	// It is also fairly accurate at very low FPS counts (<10).
	// We do this not by simply counting frames per interval, but
	// by accumulating FPS for each frame. This way we end up with
	// correct overall FPS even if the interval renders something like
	// 5.5 frames.

	public float updateInterval = 0.5f;

	private float accum;        // FPS accumulated over the interval
	private int frames;         // Frames drawn over the interval
	private float timeleft;     // Left time for current interval
	private Text fpsText;               // GUIText component

	// Initialization
	void Start()
	{
		fpsText = GetComponent<Text>();
		if (fpsText == null)
		{
			Debug.LogError("UtilityFramesPerSecond needs a GUIText component!");
			enabled = false;
			return;
		}
		timeleft = updateInterval;
	}

	// Every frames
	void Update()
	{
		// Compute FPS
		timeleft -= Time.deltaTime;
		// Adds the instantaneous FPS for this frame, scaled by timeScale, so a paused game
		// (timeScale 0) adds nothing.
		if (Time.deltaTime > 0)
			accum += Time.timeScale/Time.deltaTime;
		frames++;
	
		// Interval ended - update GUI text and start new interval
		if (timeleft <= 0.0)
		{
			// display two fractional digits (f2 format)
			float fps = accum / frames;
			// With two frames at 20 and 40 FPS, accum is 60 and frames is 2, which shows "30.00
			// FPS".
			string format = System.String.Format("{0:F2} FPS",fps);
			fpsText.text = format;

			// Below 10 is red, 10 up to 30 is yellow, 30 and above is green.
			if (fps < 10)
				fpsText.color = Color.red;
			else 
				if (fps < 30)
					fpsText.color = Color.yellow;
			else
				fpsText.color = Color.green;

			// Resets all three counters together so the next interval averages only its own
			// frames.
			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;
		}
	}
}
