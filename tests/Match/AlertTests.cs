// Alerts: damaged and destroyed structures raise alerts, shown one at a time with a minimap ping, repeats held back.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchAlertTests
{
    static Alert AlertPrefab(Alert.AlertType type, string key) => PlayerLoop.MakePrefab(key, go =>
    {
        Alert a = go.AddComponent<Alert>();
        a.typeOfAlert = type; a.localizationCodeFriendly = key; a.localizationCodeEnemy = key + "Enemy";
        a.displayTime = 3f; a.spazTime = 10f;
    }).GetComponent<Alert>();

    [Fact]
    public void Alerts_ShowOneAtATime_PingTheMinimap_AndIgnoreRepeats()
    {
        MatchScene.Reset();
        FieldInfo table = typeof(LocalizationManager).GetField("s_LocalizedStrings", BindingFlags.Static | BindingFlags.NonPublic);
        table.SetValue(null, new Dictionary<string, string> { { "Base", "Our base is under attack!" }, { "Battery", "We lost a shield battery" } });
        try
        {
            MatchScene.Answer(MsgKeys.GetLocalTeam, 0);
            PanelAlerts panel = MatchScene.Add<UIPanel>("alertsPanel").gameObject.AddComponent<PanelAlerts>();
            panel.GetComponent<UIPanel>().deactivateAllOnDismiss = true;
            SpriteText line = MatchScene.Add<SpriteText>("text", panel.gameObject);
            panel.displayText = new[] { line };
            AlertManager alerts = MatchScene.Add<AlertManager>("alerts");
            alerts.masterPanel = panel;
            alerts.alertPrefabs = new[] { AlertPrefab(Alert.AlertType.UnderAttack_Base, "Base"), AlertPrefab(Alert.AlertType.Destroyed_ShieldBattery, "Battery") };
            GameObject home = MatchCombatTests.Unit("base", 0, 1000f), battery = MatchCombatTests.Unit("battery", 0, 100f);
            home.transform.position = new Vector3(-40f, 5f, 0f);
            home.GetComponent<EnergyPool>().alertOnDamageType = Alert.AlertType.UnderAttack_Base;
            battery.GetComponent<EnergyPool>().alertOnDestroyType = Alert.AlertType.Destroyed_ShieldBattery;
            var pings = MatchScene.Record<Vector3, bool>(MsgKeys.ShowPingFromWorldSpace);
            MatchScene.Run(0.1f);

            MatchScene.Hit(home, -50f);
            MatchScene.Hit(battery, -500f);
            MatchScene.Run(0.1f);
            Assert.Equal("Our base is under attack!", line.Text);
            Assert.Equal(new Vector3(-40f, 5f, 0f), Assert.Single(pings).Item1);
            MatchScene.Run(3f);   // the first is done: the queued one shows (its battery is gone, so no ping)
            Assert.Equal("We lost a shield battery", line.Text);

            MatchScene.Run(3f);
            Assert.False(panel.gameObject.activeSelf);
            MatchScene.Hit(home, -50f);   // still inside the 10 s repeat window
            MatchScene.Run(0.1f);
            Assert.False(panel.gameObject.activeSelf);
            MatchScene.Run(5f);   // its equal left the screen 8 s ago: still held back
            MatchScene.Hit(home, -50f);
            MatchScene.Run(0.1f);
            Assert.False(panel.gameObject.activeSelf);
            MatchScene.Run(10f);  // past the 10 s that the base's last hit and the shown alert hold back its equals
            MatchScene.Hit(home, -50f);
            MatchScene.Run(0.1f);
            Assert.Equal("Our base is under attack!", line.Text);
            Assert.Equal(2, pings.Count);
            Assert.Empty(MatchScene.Errors);
        }
        finally { table.SetValue(null, null); }
    }
}
