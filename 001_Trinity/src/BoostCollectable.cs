/*
 * Asks the backend for the stage chest at the current adventure act, stage, difficulty and
 * challenge. When the reply says the chest has not been opened, it rebroadcasts the chest's reward
 * option IDs as "GotBoostsFromChest".
 */
using UnityEngine;
using QuavaVoAPIModels;

public class BoostCollectable : MonoBehaviour
{
	private void Start()
	{
        // The request goes out in Start, after OnEnable has already registered the response
        // listener, so a reply cannot arrive unheard.
        Messenger<int, int, int, int>.BroadcastToAllListeners("EndAPI:RequestStageChest",
                                                              ref GlobalSettings.sAdventureAct,
                                                              ref GlobalSettings.sAdventureStage,
                                                              ref GlobalSettings.sAdventureDifficulty,
                                                              ref GlobalSettings.sAdventureChallenge);
	}

    private void OnEnable()
    {
		Messenger<StageChestResponse>.AddListener(gameObject, "StageChestResponse", OnStageChestResponse);
	}

    private void OnDisable()
    {
		Messenger<StageChestResponse>.RemoveListener(gameObject, "StageChestResponse", OnStageChestResponse);
    }

    private void OnStageChestResponse(ref StageChestResponse response)
	{
        // An already opened chest yields no boosts.
        if (response.AlreadyOpened)
        {
            return;
        }

        int[] rewardOptions = response.RewardOptionIDs;
		Messenger<int[]>.BroadcastToAllListeners("GotBoostsFromChest", ref rewardOptions);
    }
}
