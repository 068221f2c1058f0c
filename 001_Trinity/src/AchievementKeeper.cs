/*
 * Keeps one player's achievement-tracking object. InitListener creates a GameObject named after
 * the owner, binds an AchievementLoader to the owner, resets its repeatable progress and parents
 * it under a shared "AchievementKeepers" object. DestroyListener removes it.
 */
using UnityEngine;

public class AchievementKeeper
{
  public GameObject Listener = null;    

  protected PlayerNode m_Owner = null;
  public AchievementKeeper( PlayerNode owner )  {
    m_Owner = owner;
  }

  public void   InitListener() {
    if (m_Owner == null)
    {
      return;
    }
    
    Listener = new GameObject( "AchievementKeeper - " + m_Owner.Metrics.Handle + "(" + m_Owner.Metrics.EndAccountID  + ")" );
    AchievementLoader achievement = Listener.AddComponent( typeof (AchievementLoader)) as AchievementLoader;
    if( null != achievement ) {
      achievement.SetPlayerNode( m_Owner );
      achievement.AchievementResetRepeatableProgress();
      achievement.InitializeAchievements();
    }
    // The shared parent is created on first use and found by name afterwards.
    GameObject parent = GameObject.Find("AchievementKeepers");
    if( null == parent ) {
        parent = new GameObject("AchievementKeepers");
    }
    Listener.transform.parent = parent.transform;
  }
  public void   DestroyListener() {
    if( null != Listener ) {
      GameObject.Destroy( Listener );
      Listener = null;
    }
  }
  
  /// <summary>
  /// Falls back to defaultObj while no listener exists.
  /// </summary>
  public GameObject GetListener( GameObject defaultObj ) {
    return Listener == null ? defaultObj : Listener;
  }
}
