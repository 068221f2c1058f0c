/*
 * Holds one chat message with its sender's name, IDs, locale, platform and role flags. The
 * defaults are Locale.zz, EndID -1, Platform UNKNOWN and ChatProcessed false.
 */
using UnityEngine;
using QuavaVo.Localization;

public class ChatEntry
{
    public ChatManager.MessageType Type;
    public string Name = string.Empty;
    public string Text = string.Empty;
    public Locale LanguageCode = Locale.zz;
    public long EndID = -1;
    public string PlatformUserID = string.Empty;
    public bool Developer = false;
    public bool Admin = false;
    public bool Premium = false;
    public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;
    public bool ChatProcessed = false;
}
