using UnityEngine;

public class DeleteAfterTime : MonoBehaviour
{
    public  float                   TimeToDelete                    = 2;
    
    private float                   TimeLeft;

	// Use this for initialization
	private void Start()
	{
        TimeLeft        = TimeToDelete;
	}
	
	// Update is called once per frame
	private void Update()
	{
        // Scaled time is used, so a zero timeScale halts the countdown.
        TimeLeft        -= Time.deltaTime;
        if ( TimeLeft <= 0 )
        {
            GameObjectPoolManager.Destroy( gameObject, true );
        }
	}
}
