using System.Collections.Generic;

public class PanelBoostFromChest : NewItemList 
{
    // called from Awake when the object is activated, so should be available from the start.
    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<int[]>.AddListener(gameObject, "GotBoostsFromChest", OnGotBoostsFromChest);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<int[]>.RemoveListener(gameObject, "GotBoostsFromChest", OnGotBoostsFromChest);
    }

    private void OnGotBoostsFromChest(ref int[] rewards)
    {
        Dictionary<string, int> itemDict = new Dictionary<string, int>();

        // A null or empty reward list leaves the panel hidden and the game unpaused.
        if (rewards != null && rewards.Length > 0)
        {
            BringIn();

            bool pauseGame = true;
            Messenger<bool>.BroadcastToAllListeners("PauseAdventureGame", ref pauseGame);

            for (int i = 0; i < rewards.Length; ++i)
            {
                // Each boost ID becomes a key with count 1. A repeated ID, e.g. rewards {5, 5},
                // raises the count of its key.
                string key = rewards[i].ToString();
                int count;
                itemDict.TryGetValue(key, out count);
                itemDict[key] = count + 1;
            }

            if (itemDict.Count > 0)
            {
                Messenger<Dictionary<string, int>>.BroadcastToAllListeners("ShowItemsUnlocked", ref itemDict);
            }
        }
    }

    private void OnOKButtonPressed()
    {
        // Unpauses the game that was paused when the panel came in.
        bool pauseGame = false;
        Messenger<bool>.BroadcastToAllListeners("PauseAdventureGame", ref pauseGame);
        Dismiss();
    }
}
