/*
 * Pays a team bounty when this spawnable is destroyed, with the amount set by the object's current
 * level. The level is fetched through GetPlayerLevel at Start and on every GainLevel or
 * LevelAltered message, and it is stored as a zero-based index into bountyLevels. When
 * OnSpawnableDestroyed names this object, the killer and assists are fetched with GetKiller and
 * packed into a BountyParams broadcast on RewardTeamBounty. Connected clients skip the payout.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Spawnable))]
public class BountyOnDeath : uLink.MonoBehaviour
{
  /// <summary>
  /// Payload for RewardTeamBounty; BountyRadius carries radiusLimit unchanged, so its default of -1
  /// is passed on as is.
  /// </summary>
  public class BountyParams
  {
    public GameObject DestroyedObject;
    public int BountyAmount = 0;
    public float BountyRadius = 0.0f;
    public int ReceivingTeam = 0;
    public GameObject DestroyingPlayer;
    public PlayerNode DestroyingPlayerNode;
    public List<AggroList.DamagerInfo> DestroyingAssists;
  }

  public int[] bountyLevels;
  private int currentBountyLevel;
  public float radiusLimit = -1;

  public void OnEnable()
  {
    Messenger.AddListener(gameObject, "GainLevel", OnGainLevel);
    Messenger<int>.AddListener(gameObject, "LevelAltered", OnLevelAltered);
    Messenger<GameObject, GameObject, int>.AddListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
  }

  public void OnDisable()
  {
    Messenger.RemoveListener(gameObject, "GainLevel", OnGainLevel);
    Messenger<int>.RemoveListener(gameObject, "LevelAltered", OnLevelAltered);
    Messenger<GameObject, GameObject, int>.RemoveListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
  }

  public void Start()
  {
    UpdateBountyFromLevel();
  }

  private void OnSpawnableDestroyed(ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int DestroyingTeam)
  {
    if (null == Spawnable)
    {
      return;
    }

    if (uLink.Network.isClient &&
        uLink.NetworkStatus.Connected == uLink.Network.status)
    {
      // not server or standalone Don't reward team bounties on clients
      return;
    }

    // did we die?
    if (Spawnable.GetInstanceID() == gameObject.GetInstanceID())
    {
      GameObject DestroyingGameObject = null;
      PlayerNode DestroyingPlayerNode = null;
      List<AggroList.DamagerInfo> DestroyingAssists = null;
      Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo>>.Broadcast(gameObject, "GetKiller", ref DestroyingGameObject, ref DestroyingPlayerNode, ref DestroyingAssists, true);

      // Reward the team
      RewardTeamBounty(Spawnable, DestroyingTeam, DestroyingGameObject, DestroyingPlayerNode, DestroyingAssists);
    }
  }

  private void OnGainLevel()
  {
    UpdateBountyFromLevel();
  }

  private void OnLevelAltered(ref int Level)
  {
    UpdateBountyFromLevel();
  }

  private void RewardTeamBounty(GameObject DestroyedSpawnableGameObject, int DestroyingTeam, GameObject DestroyingGameObject, PlayerNode DestroyingPlayerNode, List<AggroList.DamagerInfo> DestroyingAssists)
  {
    // The index is checked against the array, and an entry of zero or less pays nothing; for
    // example, bountyLevels {10, 25, 50} at level 2 pays 25, while level 4 pays nothing.
    if ((bountyLevels.Length > currentBountyLevel) &&
        (bountyLevels[currentBountyLevel] > 0))
    {
      BountyParams Params = new BountyParams();
      Params.DestroyedObject = DestroyedSpawnableGameObject;
      Params.BountyAmount = bountyLevels[currentBountyLevel];
      Params.BountyRadius = radiusLimit;
      Params.ReceivingTeam = DestroyingTeam;
      Params.DestroyingPlayer = DestroyingGameObject;
      Params.DestroyingPlayerNode = DestroyingPlayerNode;
      Params.DestroyingAssists = DestroyingAssists;

      Messenger<BountyParams>.BroadcastToAllListeners(MsgKeys.RewardTeamBounty, ref Params);
    }
  }

  private void UpdateBountyFromLevel()
  {
    int level = -1;
    Messenger<int>.Broadcast(gameObject, MsgKeys.GetPlayerLevel, ref level, true);

    // A level of 0 or less, including the -1 left when no listener answers, keeps the previous
    // index, which starts at 0.
    if (level > 0)
    {
      currentBountyLevel = (int)level - 1;
    }
  }
}
