// Beside tests/Start/StartBootTests.cs (the language file the backend names labels the menu): locale switches swap
// objects, translation rules, the chat's locale, the language file's labels.
using QuavaVo.Localization;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BootLocalizationTests : BootTest
{
    [Fact]
    public void Locale_ASwitchSwapsTheLocalizedObjects_AndTheChatFollows()
    {
        BootScene.Reset();
        BootScene.Add<LocalizationManager>();
        var swap = BootScene.Add<LocalizedObject>();
        GameObject en = new GameObject("en"), ru = new GameObject("ru");
        en.AddComponent<MeshRenderer>(); ru.AddComponent<MeshRenderer>();
        swap.m_LocaleItems = new[] { new LocalizedObject.LocaleItem { m_Object = en, m_Locale = Locale.en }, new LocalizedObject.LocaleItem { m_Object = ru, m_Locale = Locale.ru } };
        // One frame lets LocalizedObject start; under the starting locale the ru object stays
        // hidden.
        PlayerLoop.RunFrames(1);
        Assert.False(ru.GetComponent<Renderer>().enabled);

        // SetLocale applies at once, without a frame, and with no explicit chat choice made the
        // chat locale follows it.
        LocalizationManager.SetLocale("ru");
        Assert.True(ru.GetComponent<Renderer>().enabled);
        Assert.False(en.GetComponent<Renderer>().enabled);
        Assert.Equal(Locale.ru, LocalizationManager.CurrentChatLocale);
    }

    [Fact]
    public void Translate_KeepsColourPrefix_FormatsInTheLocaleCulture_AndFallsBackToTheKey()
    {
        BootScene.Reset();
        // With no string table loaded, Translate gives an empty string rather than the key.
        Assert.Equal("", LocalizationManager.Translate("Hi"));
        BootScene.Static(typeof(LocalizationManager), "s_LocalizedStrings", new System.Collections.Generic.Dictionary<string, string> { { "Hi", "Hi {0:N1}" }, { "Root", "R" } });
        // A leading bracketed tag is kept and only the rest is looked up; {0:N1} formats 1.5 as
        // "1.5" here and as "1,5" under ru at the end.
        Assert.Equal("[#FF0000]Hi 1.5", LocalizationManager.Translate("[#FF0000]Hi", null, 1.5));
        // With a root key given, "[\"]" is translated by that key, so "[b][\"]" with "Root" gives
        // "[b]R"; without one it gives "".
        Assert.Equal("[b]R", LocalizationManager.Translate("[b][\"]", "Root"));
        Assert.Equal("", LocalizationManager.Translate("[\"]"));
        // With no arguments the string is returned unformatted, placeholder and all.
        Assert.Equal("Hi {0:N1}", LocalizationManager.Translate("Hi"));
        // TryTranslate falls back to the key where Translate would give an empty string.
        Assert.Equal("Nope", LocalizationManager.TryTranslate("Nope"));
        LocalizationManager.SetLocale(Locale.ru);
        Assert.Equal("Hi 1,5", LocalizationManager.Translate("Hi", null, 1.5));
    }

    // The backend's language file (read here from the stand-in's lang/en.json beside the tests; the boot downloads it from the stand-in)
    // holds the labels the code asks for by name (a status effect's text, as the tooltips and the evolve panel show it).
    [Fact]
    public void LanguageFile_LabelsAStatusEffectsText()
    {
        BootScene.Reset();
        // The table is read from lang/en.json in the test output directory and set back to null at
        // the end, so later tests start without it.
        BootScene.Static(typeof(LocalizationManager), "s_LocalizedStrings", Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(
            System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "lang", "en.json"))));
        var haste = new GameObject("haste").AddComponent<StatusEffectMovementAdjust>();
        haste.m_TopSpeedAdjust = 0.25f;
        // A top speed adjust of 0.25 reads as "+25% Speed" through the file's label.
        Assert.Equal("+25% Speed", haste.GetDescriptor(", "));
        BootScene.Static(typeof(LocalizationManager), "s_LocalizedStrings", null);
    }

    [Fact]
    public void Locale_SameOrUnknownLocaleChangesNothing_AndChatKeepsAnExplicitChoice()
    {
        BootScene.Reset();
        BootScene.Add<LocalizationManager>();
        int changes = 0;
        Messenger<Locale>.AddListener(new GameObject("ears"), "LocaleChanged", (ref Locale l) => changes++);
        LocalizationManager.SetLocale("en");
        // Setting the current locale again and setting an unknown name both leave LocaleChanged
        // unraised.
        LocalizationManager.SetLocale("klingon");
        Assert.Equal(0, changes);
        // The region suffix is dropped: pt_BR maps to pt.
        Assert.Equal(Locale.pt, LocalizationManager.GetLocaleFromString("pt_BR"));

        LocalizationManager.SetChatLocale(Locale.de);
        LocalizationManager.SetChatLocale(Locale.ja);
        // Only this SetLocale raises LocaleChanged, so SetChatLocale raises none; it also leaves
        // the explicitly chosen chat locale in place.
        LocalizationManager.SetLocale(Locale.fr);
        Assert.Equal(1, changes);
        Assert.Equal(Locale.de, LocalizationManager.CurrentChatLocale);

        var swap = BootScene.Add<LocalizedObject>();
        GameObject en = new GameObject("en"), ru = new GameObject("ru");
        // en starts disabled so the check shows the start pass enabling it: with no item for fr,
        // the en item is the one shown.
        en.AddComponent<MeshRenderer>().enabled = false; ru.AddComponent<MeshRenderer>();
        swap.m_LocaleItems = new[] { new LocalizedObject.LocaleItem { m_Object = en, m_Locale = Locale.en }, new LocalizedObject.LocaleItem { m_Object = ru, m_Locale = Locale.ru } };
        PlayerLoop.RunFrames(1);
        Assert.True(en.GetComponent<Renderer>().enabled);
        Assert.False(ru.GetComponent<Renderer>().enabled);
    }
}
