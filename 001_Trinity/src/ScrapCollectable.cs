/*
 * Scrap pickup that credits its worth to the collector's ATOMs when the base collection succeeds.
 * It counts as full once the collector reports a scrap percent of 1 or more.
 */
using UnityEngine;

public class ScrapCollectable : Collectable {
	public int m_Worth = 0;
	
	protected override bool Collect(GameObject Collector)		
	{
		if(base.Collect(Collector))
		{
			int value = m_Worth;
			Messenger<int>.Broadcast(Collector, MsgKeys.AlterATOMs, ref value, true);
			return true;
		}
		return false;
	}
	
	protected override bool TestifFull(GameObject Collector)
	{
		float percent = 0f;
		Messenger<float>.Broadcast(Collector, "GetScrapPercent", ref percent, true);
		if(percent < 1f)
		{
			return false;
		}
		return true;
	}
}
