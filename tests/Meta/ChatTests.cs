// Chat: typed lines and slash commands, lines logged through the profanity filter, developer-only commands, moderation from a name click.
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaChatTests : System.IDisposable
{
    readonly string m_Folder = Resources.Folder;

    // The filter keeps the word list it first loads: each test starts and ends without one.
    public void Dispose()
    {
        Resources.Folder = m_Folder;
        MetaScene.Static(typeof(ProfanityFilter), "m_Init", false);
        MetaScene.Static(typeof(ProfanityFilter), "m_Profanity", null);
    }

    static ChatLog Scene(out ChatInputField input)
    {
        MetaScene.Static(typeof(ProfanityFilter), "m_Init", false);
        string folder = Path.Combine(Path.GetTempPath(), "t2-res");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "badwords.txt"), "{\"Words\":{\"darn\":\"\"},\"Phrases\":{\"go home\":\"\"}}");
        Resources.Folder = folder;
        GlobalSettings.SetProfanityFilterEnabled(true);
        MetaScene.Add<ChatManager>("chat");
        GameObject logGo = MetaScene.Asleep("log");
        var log = logGo.AddComponent<ChatLog>();
        log.m_ChatScrollList = MetaScene.Add<UIScrollList>("lines", logGo);
        log.chatLineContainerPrefab = PlayerLoop.MakePrefab("line", go => MetaScene.Add<SpriteText>("text", go)).AddComponent<ChatLineContainer>();
        log.chatLineContainerPrefab.myText = log.chatLineContainerPrefab.GetComponentInChildren<SpriteText>();
        GameObject inputGo = MetaScene.Asleep("input");
        input = inputGo.AddComponent<ChatInputField>();
        input.myTextFieldChatInput = MetaScene.Add<UITextField>("field", inputGo);
        MetaScene.Wake(logGo); MetaScene.Wake(inputGo);
        return log;
    }

    [Fact]
    public void Chat_IncomingLineIsFiltered_AndTypedConcedeIsACommand()
    {
        MetaScene.Reset();
        var concedes = MetaScene.Record("InitiateConcede");
        ChatLog log = Scene(out ChatInputField input);

        // A line relayed by the match server reaches the client's ChatManager.
        Object.FindObjectOfType<ChatManager>().ApplyGlobalChatText("Bob", "Oh DARN, go home", false, null);
        var line = log.m_ChatScrollList.GetItem(0).gameObject.GetComponent<ChatLineContainer>();
        Assert.Contains("Bob", line.myText.Text);
        Assert.EndsWith("Oh ****, ** ****", line.myText.Text);

        input.myTextFieldChatInput.Text = "/concede";
        input.myTextFieldChatInput.Commit();
        Assert.Single(concedes);
        Assert.Equal("", input.myTextFieldChatInput.Text);
    }

    [Fact]
    public void SlashCommands_DeveloperOnlyForDevelopers_FilterCanBeTurnedOff()
    {
        MetaScene.Reset();
        var debug = MetaScene.Record<bool>(MsgKeys.ShowDebugOptions);
        ChatLog log = Scene(out ChatInputField input);
        string cmd = "/debug"; bool consumed = false;
        Messenger<string, bool>.BroadcastToAllListeners("CheckClientSlashCommand", ref cmd, ref consumed);
        Assert.False(consumed);
        Assert.Empty(debug);
        MetaScene.User.IsDeveloper = true;
        Messenger<string, bool>.BroadcastToAllListeners("CheckClientSlashCommand", ref cmd, ref consumed);
        Assert.True(consumed);
        Assert.Single(debug);
        cmd = "/nonsense";
        Messenger<string, bool>.BroadcastToAllListeners("CheckClientSlashCommand", ref cmd, ref consumed);
        Assert.False(consumed);

        Assert.True(ProfanityFilter.ContainsProfanity("darn!"));
        Assert.False(ProfanityFilter.ContainsProfanity("darnation"));
        GlobalSettings.SetProfanityFilterEnabled(false);
        Object.FindObjectOfType<ChatManager>().ApplyGlobalChatText("Ann", "darn", false, null);
        Assert.EndsWith("darn", log.m_ChatScrollList.GetItem(0).gameObject.GetComponent<ChatLineContainer>().myText.Text);
        GlobalSettings.SetProfanityFilterEnabled(true);
    }

    // The menu's chat has no separate notification list: a screen resize and the expand button still resize and lay out its lines.
    [Fact]
    public void ChatWithoutNotificationList_ResizesAndExpands()
    {
        MetaScene.Reset();
        ChatLog log = Scene(out ChatInputField input);
        Object.FindObjectOfType<ChatManager>().ApplyGlobalChatText("Bob", "hello", false, null);
        var line = log.m_ChatScrollList.GetItem(0).gameObject.GetComponent<ChatLineContainer>();
        float size = line.GetTextCharacterSize();
        float x = 1024f, y = 384f;
        Messenger<float, float>.BroadcastToAllListeners("ScreenResolutionChanged", ref x, ref y);
        Assert.Equal(size * 1.5f, line.GetTextCharacterSize(), 3);

        var errors = new System.Collections.Generic.List<string>();
        Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) errors.Add(text); });
        log.SendMessage("ChatExpandButtonPressed");
        UnityEngine.PlayerLoop.RunFrames(60);   // past the expand animation
        Application.RegisterLogCallback(null);
        Assert.Empty(errors);
    }

    // The job from the start's commands: two clients against its lobby; a developer types a line in the menu's chat, the other player, started
    // after it, sees it (the lobby's replay) and clicks the name, whose box's mute of another player, not a developer's, is refused by the backend;
    // he types a line, the developer clicks its name (his chat's second line), whose box mutes the player (the backend takes it from the
    // developer's client); the kick logs the player in again, the lobby reads the mute, and the player's next line goes to no one.
    [Fact]
    public void TypedChatLine_ReachesTheAdmin_WhoseNameClickMutesThePlayersNextLine()
    {
        using (var host = new RunHost("--developer", "4242"))
        {
            host.Start("lobby");
            RunWorld admin = host.Start("client", 4242);
            Assert.True(host.Press("ButtonChat.OnPress", admin));
            Assert.True(host.Press("PanelChat.OnChatButtonClicked", admin));
            Assert.True(host.Press("type:hi all", admin));
            RunWorld b = host.Start("client", 4343);
            Assert.True(host.Press("ButtonChat.OnPress", b));
            Assert.True(host.Press("ChatLine(Clone).OnNameClick", b));
            Assert.True(host.Press("PanelChatOptions(Clone).MuteButtonPressed", b));
            Assert.True(host.UntilLogged("/account/AddDisciplineLog -> error 9"));
            Assert.True(host.Press("PanelChat.OnChatButtonClicked", b));
            Assert.True(host.Press("type:hello there", b));
            Assert.True(host.Press("ChatLine(Clone)#2.OnNameClick", admin));
            Assert.True(host.UntilLogged("[panel] PanelChatOptionsAdmin(Clone) Player "));
            Assert.True(host.Press("PanelChatOptionsAdmin(Clone).MuteButtonPressed", admin));
            Assert.True(host.Until(() => host.Count("Received 'Muted' From Lobby") == 2));   // logged in again after each of the box's two kicks
            Assert.True(host.Press("MessageBox_YesNo.OnCancel", b));
            Assert.True(host.Press("PanelChat.OnChatButtonClicked", b));
            Assert.True(host.Press("type:still here", b));
            Assert.True(host.Until(() => host.Count("Received 'Muted' From Lobby") == 3));
            host.Until(() => false, 120);
            Assert.Equal(0, host.Count("): still here"));
        }
    }
}
