using UnityEngine;

public class BlurControl : MonoBehaviour
{
	private float value = 0;

	// Use this for initialization
	void Start() 
	{
		value = 0.0f;
		transform.renderer.material.SetFloat("_blurSizeXY", value);
	}
	
	// Update is called once per frame
	void Update()
	{
		// The value is kept between key presses, so the blur can be adjusted
		// without holding a button down. 20 is the max value.
		if (Input.GetButton("Up"))
		{
			// Rises by one per second held, so climbing from 0 to the cap of 20 takes 20 seconds.
			this.value += Time.deltaTime;
			if (this.value > 20)
				this.value = 20;
			transform.renderer.material.SetFloat("_blurSizeXY", this.value);
		}
		else if (Input.GetButton("Down"))
		{
			this.value = (this.value - Time.deltaTime) % 20;
			// Clamp at 0 so holding Down cannot make the blur size negative.
			if (this.value < 0)
				this.value = 0;
			transform.renderer.material.SetFloat("_blurSizeXY", this.value);
		}
	}
	
	void OnGUI()
	{
		GUI.TextArea(new Rect(10,10,200,50), "Press the 'Up' and 'Down' arrows \nto interact with the blur plane\nCurrent value: "+ this.value);
	}	
}
