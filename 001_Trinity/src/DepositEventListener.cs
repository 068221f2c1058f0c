using UnityEngine;
using System.Collections;

/// <summary>
/// This class listens for the deposit event messages and plays the proper 
/// ballista animations. NOTE this is assuming the ballistas are server 
/// created. This doesn't have network stuff on it.
/// </summary>
public class DepositEventListener : MonoBehaviour 
{
	//we want to keep track of a bunch of ballistas so we can play their
	//deposit event animations that is triggered by players touching the 
	//capital hardpoints
	public GameObject[] m_Ballistas;
	public int m_Team = -1;
	protected bool m_EventInProgress = false;

	private void Start() 
	{
		//start loops for event
		for(int i = 0; i < m_Ballistas.Length; ++i)
		{
			if(m_Ballistas[i] != null)
			{
				// Play, then speed 0, freezes the charge-up clip at its start. From then on,
				// normalizedTime drives it as a progress bar.
				m_Ballistas[i].animation.Play("Anim_Ballista Charge up");
				m_Ballistas[i].animation["Anim_Ballista Charge up"].speed = 0.0f;
			}
		}
	}

    private void OnEnable()
    {
		//register events for if a deposit event kicks off before pickedup by team member
		Messenger<int>.AddListener(gameObject, "BeginScrapDepositEvent", OnBeginScrapDepositEvent);
		//register events for if a player on TEAM kicks off deposit event
		Messenger<int>.AddListener(gameObject, "ClientBeginScrapDepositEvent", OnBeginScrapDepositEvent);
		
		Messenger<int, int, int, PlayerNode>.AddListener(gameObject,"TeamScrapDepositUpdate", OnPlayerDepositedScrap);
	}
    
    private void OnDisable()
    { 
		Messenger<int>.RemoveListener(gameObject, "BeginScrapDepositEvent", OnBeginScrapDepositEvent);
		Messenger<int>.RemoveListener(gameObject, "ClientBeginScrapDepositEvent", OnBeginScrapDepositEvent);
		
		Messenger<int, int, int, PlayerNode>.RemoveListener(gameObject, "TeamScrapDepositUpdate", OnPlayerDepositedScrap);
	}
	
	//called whenever a message is sent that says teamID started deposit event
	private void OnBeginScrapDepositEvent(ref int teamBegan)
	{
		// Only an exact team match fires. Unlike deposit updates, -1 here matches only a teamBegan
		// of -1.
		if(teamBegan == m_Team)
		{
			Hardpoints hardpoints = GetComponent<Hardpoints>();
			// Without Hardpoints on this object, nothing fires and the event flag stays unset.
			if(hardpoints)
			{
				// Set before firing; it blocks charge-up updates until the fire animation ends.
				m_EventInProgress = true;
				
				//fire loadouts for all
				for( int i = 0; i < hardpoints.m_LoadoutPrefabs.Length; ++i )
				{
					if( hardpoints.m_LoadoutPrefabs[i] == null )
					{
						continue;
					}
		
					bool noResource = false;
		            bool scrapCapital = true;
					
					// The first pass fires every loadout with scrapCapital true. The network call
					// is made only on the server.
					if( uLink.Network.isServerOrCellServer )
		            {
						Messenger<int, bool>.Broadcast(gameObject, "FireLoadoutNetwork", ref i, ref scrapCapital, true);
		            }

					Messenger<int, bool, bool>.Broadcast(gameObject,"FireLoadoutTrigger", ref i, ref scrapCapital, ref noResource, true);
				}
				
				// The second pass fires every loadout again with scrapCapital false. The network
				// call is made only on a connected client.
				for( int i = 0; i < hardpoints.m_LoadoutPrefabs.Length; ++i )
				{
					if( hardpoints.m_LoadoutPrefabs[i] == null )
					{
						continue;
					}
		
					bool noResource = false;
		            bool scrapCapital = false;
		            if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
		            {
		                Messenger<int, bool>.Broadcast(gameObject, "FireLoadoutNetwork", ref i, ref scrapCapital, true);
		            }

		            Messenger<int, bool, bool>.Broadcast(gameObject, "FireLoadoutTrigger", ref i, ref scrapCapital, ref noResource, true);
				}
				
				// Sent after both passes have fired, before the fire animation starts.
				Messenger.BroadcastToAllListeners("EndScrapDepositEvent");
				StartCoroutine( PlayFireAnimation() );
			}
		}
	}
	
	//plays the ballista fire animations and clears the event flag once they are done
	System.Collections.IEnumerator PlayFireAnimation()
	{
		CancelInvoke("PlayFireAnimation");

		float clipLength = 0;
		for(int i = 0; i < m_Ballistas.Length; ++i)
		{
			if(m_Ballistas[i] != null)
			{
				//play animation
				m_Ballistas[i].animation["Anim_Ballista Fire"].normalizedTime = 0;
				m_Ballistas[i].animation.Play("Anim_Ballista Fire");
				m_Ballistas[i].animation["Anim_Ballista Fire"].wrapMode = WrapMode.Once;

				//get the clip length
				clipLength = m_Ballistas[i].animation["Anim_Ballista Fire"].clip.length;
			}
		}
		
		//wait for the animation to finish
		yield return new WaitForSeconds(clipLength);
		m_EventInProgress = false;
	}
	
	//keep track of scrap deposits
	private void OnPlayerDepositedScrap(ref int Deposited, ref int Threshold, ref int TeamDeposited, ref PlayerNode player)
	{
		//when no event is in progress, animate the charge up
		if(!m_EventInProgress)
		{
			//make sure team is correct and amount is at desired setting
			if(m_Team == -1 || m_Team == TeamDeposited)
			{
				//get lerp value
				float val = Mathf.Min(1.0f, ((float)Deposited / (float)Threshold));
				//set values
				for(int i = 0; i < m_Ballistas.Length; ++i)
				{
					if(m_Ballistas[i] != null)
					{
						m_Ballistas[i].animation.Play("Anim_Ballista Charge up");
						m_Ballistas[i].animation["Anim_Ballista Charge up"].speed = 0.0f;
						m_Ballistas[i].animation["Anim_Ballista Charge up"].normalizedTime = val;
					}
				}
			}
		}
	}
}
