using System.Collections.Generic;
using UnityEngine;
using ManagedSteam;

namespace SteamworksAPI
{
	/// <summary>
	/// Steam friends, names and avatars for the game's API and UI.
	/// </summary>
	public class Utils
	{
		public enum ImageSize
		{
			SMALL,
			MEDIUM,
			LARGE
		}

		/// <summary>
		/// Sends the Steam friends list to "SetFriendList"; avatars use the "steam:" image URL, and a friend
		/// Steam sees playing this game is an app user. Steam knows no game account: EndAccountID is -1 (none)
		/// until the lobby's status names it.
		/// </summary>
		public void GetFriendsForApi()
		{
			if (!Steamworks.IsLoggedOn)
			{
				return;
			}
			SteamFriends friends = Steamworks.SteamInterface.Friends;
			uint appID = Steamworks.SteamInterface.Utils.GetAppID().Value;
			List<QuavaVoAPIModels.FriendRecord> records = new List<QuavaVoAPIModels.FriendRecord>();
			for (int i = 0, count = friends.GetFriendCount(); i < count; ++i)
			{
				SteamTypes.SteamID id = friends.GetFriendByIndex(i);
				SteamTypes.FriendGameInfo game;
				records.Add(new QuavaVoAPIModels.FriendRecord
				{
					EndAccountID = -1,
					PlatformUserID = id.ToString(),
					FirstName = friends.GetFriendPersonaName(id),
					LastName = string.Empty,
					ImageUrl = "steam:" + id.ToString(),
					IsAppUser = friends.GetFriendGamePlayed(id, out game) && game.GameID.Value == appID,
					IsFriend = true,
				});
			}
			QuavaVoAPIModels.FriendRecord[] array = records.ToArray();
			Messenger<QuavaVoAPIModels.FriendRecord[]>.BroadcastToAllListeners("SetFriendList", ref array);
		}

		public string GetHandleFromSteamID(SteamTypes.SteamID id)
		{
			return null == Steamworks.SteamInterface ? string.Empty : Steamworks.SteamInterface.Friends.GetFriendPersonaName(id);
		}

		public bool TryParseSteamID(string text, out SteamTypes.SteamID id)
		{
			ulong value;
			bool parsed = ulong.TryParse(text, out value) && value != 0;
			id = new SteamTypes.SteamID(parsed ? value : 0);
			return parsed;
		}

		/// <summary>
		/// The user's Steam avatar as a texture; null when Steam has no image for it.
		/// </summary>
		public Texture2D GetTextureFromSteamID(SteamTypes.SteamID id, ImageSize size)
		{
			Steam steam = Steamworks.SteamInterface;
			if (null == steam)
			{
				return null;
			}
			int image = size == ImageSize.SMALL ? steam.Friends.GetSmallFriendAvatar(id)
				: size == ImageSize.LARGE ? steam.Friends.GetLargeFriendAvatar(id)
				: steam.Friends.GetMediumFriendAvatar(id);
			uint width, height;
			if (0 == image || !steam.Utils.GetImageSize(image, out width, out height))
			{
				return null;
			}
			byte[] rgba = new byte[width * height * 4];
			if (!steam.Utils.GetImageRGBA(image, rgba))
			{
				return null;
			}
			// Steam rows run top down and texture rows bottom up.
			Color32[] pixels = new Color32[width * height];
			for (int y = 0; y < height; ++y)
			{
				for (int x = 0; x < width; ++x)
				{
					int src = (int)(((height - 1 - y) * width + x) * 4);
					pixels[y * width + x] = new Color32(rgba[src], rgba[src + 1], rgba[src + 2], rgba[src + 3]);
				}
			}
			Texture2D texture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false);
			texture.SetPixels32(pixels);
			texture.Apply();
			return texture;
		}
	}
}
