using UnityEngine;
using UnityEngine.UI;

public class FpsDisplay : MonoBehaviour 
{
	public Text FpsDisplayText;
	
	private float updateInterval = 0.5f;
	private float accum = 0.0f; // FPS accumulated over the interval
	private float frames = 0.0f; // Frames drawn over the interval
	private float timeleft; // Left time for current interval
	
	// Use this for initialization
	void Start()
	{
		timeleft = updateInterval;  
	}
	
	// Update is called once per frame
	void Update()
	{
		timeleft -= Time.deltaTime;
		// Sums the per-frame rate scaled by timeScale. At 60 fps and timeScale 1, each frame adds
		// 60, and the mean is 60. A paused game shows 0.
		accum += Time.timeScale/Time.deltaTime;
		++frames;
		
		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 )
		{
			// display two fractional digits (f2 format)
			float fps = accum/frames;
			FpsDisplayText.text = System.String.Format("FrameRate = {0:F2}",fps);
			
			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;
		}
	}
}
