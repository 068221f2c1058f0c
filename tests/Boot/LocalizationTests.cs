// Job 3: localization: the language file comes through the web API, labels translate, locale switches relabel and swap objects.
using QuavaVo.Localization;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BootLocalizationTests : BootTest
{
    [Fact]
    public void Localization_LoadsTheLanguageFile_RelabelsTheUi_AndSwapsObjectsPerLocale()
    {
        BootScene.Reset();
        using var server = new BootWebServer((path, q, b) => (200, "{\"Play\":\"Играть\",\"Hi\":\"Привет, {0}\"}"));
        BootScene.Add<LocalizationManager>();
        BootScene.Add<QuavaVoAPI>().m_WaitForExternalSettings = true;
        SpriteText label = BootScene.Label("Play");
        label.Text = "Play";
        var swap = BootScene.Add<LocalizedObject>();
        GameObject en = new GameObject("en"), ru = new GameObject("ru");
        en.AddComponent<MeshRenderer>(); ru.AddComponent<MeshRenderer>();
        swap.m_LocaleItems = new[] { new LocalizedObject.LocaleItem { m_Object = en, m_Locale = Locale.en }, new LocalizedObject.LocaleItem { m_Object = ru, m_Locale = Locale.ru } };
        PlayerLoop.RunFrames(1);
        Assert.False(ru.GetComponent<Renderer>().enabled);

        LocalizationManager.SetLocale("ru");
        Assert.True(ru.GetComponent<Renderer>().enabled);
        Assert.False(en.GetComponent<Renderer>().enabled);
        LocalizationManager.LoadLanguageFile(server.Url + "lang/ru.json");
        Assert.True(BootScene.RunUntil(() => LocalizationManager.IsReady));

        Assert.Equal("Играть", label.Text);
        Assert.Equal("Привет, Bob", LocalizationManager.Translate("Hi", null, "Bob"));
        Assert.Equal(Locale.ru, LocalizationManager.CurrentChatLocale);
    }

    [Fact]
    public void Translate_KeepsColourPrefix_FormatsInTheLocaleCulture_AndFallsBackToTheKey()
    {
        BootScene.Reset();
        Assert.Equal("", LocalizationManager.Translate("Hi"));
        BootScene.Static(typeof(LocalizationManager), "s_LocalizedStrings", new System.Collections.Generic.Dictionary<string, string> { { "Hi", "Hi {0:N1}" }, { "Root", "R" } });
        Assert.Equal("[#FF0000]Hi 1.5", LocalizationManager.Translate("[#FF0000]Hi", null, 1.5));
        Assert.Equal("[b]R", LocalizationManager.Translate("[b][\"]", "Root"));
        Assert.Equal("", LocalizationManager.Translate("[\"]"));
        Assert.Equal("Hi {0:N1}", LocalizationManager.Translate("Hi"));
        Assert.Equal("Nope", LocalizationManager.TryTranslate("Nope"));
        LocalizationManager.SetLocale(Locale.ru);
        Assert.Equal("Hi 1,5", LocalizationManager.Translate("Hi", null, 1.5));
    }

    [Fact]
    public void Locale_SameOrUnknownLocaleChangesNothing_AndChatKeepsAnExplicitChoice()
    {
        BootScene.Reset();
        BootScene.Add<LocalizationManager>();
        int changes = 0;
        Messenger<Locale>.AddListener(new GameObject("ears"), "LocaleChanged", (ref Locale l) => changes++);
        LocalizationManager.SetLocale("en");
        LocalizationManager.SetLocale("klingon");
        Assert.Equal(0, changes);
        Assert.Equal(Locale.pt, LocalizationManager.GetLocaleFromString("pt_BR"));

        LocalizationManager.SetChatLocale(Locale.de);
        LocalizationManager.SetChatLocale(Locale.ja);
        LocalizationManager.SetLocale(Locale.fr);
        Assert.Equal(1, changes);
        Assert.Equal(Locale.de, LocalizationManager.CurrentChatLocale);

        var swap = BootScene.Add<LocalizedObject>();
        GameObject en = new GameObject("en"), ru = new GameObject("ru");
        en.AddComponent<MeshRenderer>().enabled = false; ru.AddComponent<MeshRenderer>();
        swap.m_LocaleItems = new[] { new LocalizedObject.LocaleItem { m_Object = en, m_Locale = Locale.en }, new LocalizedObject.LocaleItem { m_Object = ru, m_Locale = Locale.ru } };
        PlayerLoop.RunFrames(1);
        Assert.True(en.GetComponent<Renderer>().enabled);
        Assert.False(ru.GetComponent<Renderer>().enabled);
    }
}
