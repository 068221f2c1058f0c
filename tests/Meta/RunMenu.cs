// The start program's main menu scene for the meta-game tests: the "api" object of MetaScene answers the web API's queries,
// and a press is the player's hand as the start program's --press makes it (the method a menu button calls, on its object).
using UnityEngine;

static class RunMenu
{
    public static MainMenuManager Load()
    {
        MetaScene.Reset();
        Object.DontDestroyOnLoad(MetaScene.Api);
        BootScenes.Register(new BootScenes.Options());
        Application.LoadLevel("UI - Main Menu");
        UnityEngine.PlayerLoop.RunFrames(2);
        return Object.FindObjectOfType<MainMenuManager>();
    }

    public static void Press(string target)
    {
        int dot = target.LastIndexOf('.');
        GameObject.Find(target.Substring(0, dot)).SendMessage(target.Substring(dot + 1));
        UnityEngine.PlayerLoop.RunFrames(2);
    }
}
