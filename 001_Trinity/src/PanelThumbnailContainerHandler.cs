using UnityEngine;

public class PanelThumbnailContainerHandler : PanelUtility
{
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		
		// DontRequireReceiver lets children without a handler ignore the message.
		BroadcastMessage("PopulateThumbnailContainer", SendMessageOptions.DontRequireReceiver);
	}

	public override void OnDismissEnd(EZTransition EZTFinished)
	{
		base.OnDismissEnd(EZTFinished);
		
		// If we're supposed to cache, cache
		if (WebUIImageManager.ShouldCache() == true)
		{
			// While images are cached, thumbnails stay loaded for the next bring-in and nothing is
			// unloaded.
			return;
		}
				
		// Clear the containers
		BroadcastMessage("ClearThumbnailContainer", SendMessageOptions.DontRequireReceiver);
		
		// Destroy our image container
		Invoke("Cleanup", 0);
	}
	
	/// <summary>
	/// Runs a frame later, so the cleared thumbnails are destroyed before unused assets are
	/// unloaded.
	/// </summary>
	private void Cleanup()
	{
		// Unload unused assets
		Resources.UnloadUnusedAssets();
		
		// Flag the container to delete
		System.GC.Collect(); // the gets the object marke
		System.GC.WaitForPendingFinalizers(); // this gets the object destroyed.	
	}
}
