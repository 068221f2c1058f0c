using UnityEngine;

// Ship, weapon and avatar info handed out by PlayerShipList, with the option and skins of each.
public class PlayerShipListUI : MonoBehaviour
{
	[System.Serializable]
	public class SShipInfo
	{
		public int optionID;
		public QuavaVoAPIModels.Option option;
		public SSkinInfo[] skinInfo;
	}

	[System.Serializable]
	public class SSkinInfo
	{
		public int optionID;
		public Color buttonColor = Color.blue;
	}
}
