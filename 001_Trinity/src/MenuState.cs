/*
 * Lists menu screens and their intro animations; None, the zero value, is the default.
 */
using System.Runtime.CompilerServices;

public enum MenuState
{
    None,
    Lobby,
    Dragons,
    Weapons,
    Intro,
    DragonEvolveAnim,
    MatchIntro,
    MainMenuMapIntro,
    DragonsIntro,
    WeaponsIntro
}
