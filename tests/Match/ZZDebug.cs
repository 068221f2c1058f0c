using UnityEngine;
using Xunit;
using Xunit.Abstractions;
[Collection("Engine")]
public class ZZDebug
{
    readonly ITestOutputHelper o; public ZZDebug(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void Dbg()
    {
        MatchZone.Load();
        Application.RegisterLogCallback((t, s, ty) => o.WriteLine(ty + ": " + t + (ty == LogType.Exception ? s : "")));
        MatchScene.Run(15f);
        foreach (var ai in Object.FindObjectsOfType<AIControl>()) { var t = EnergyPool.Type.HEALTH; float pc = -1; Messenger<EnergyPool.Type, float>.Broadcast(ai.gameObject, "GetEnergyPercent", ref t, ref pc, true);
 var f = typeof(AIControl).GetField("m_Fleeing", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
 var md = typeof(AIControl).GetField("m_MoveToData", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(ai);
 var tg = md.GetType().GetField("Target").GetValue(md); var lt = md.GetType().GetField("LiveTarget").GetValue(md);
 var pa = typeof(AIControl).GetField("m_Paused", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(ai);
 o.WriteLine(ai.name + " " + ai.transform.position + " v=" + ai.rigidbody.velocity + " hp%=" + pc + " flee=" + f.GetValue(ai) + " tgt=" + tg + " live=" + lt + " paused=" + pa + " drag=" + ai.rigidbody.drag + " dl=" + typeof(AIControl).GetField("m_DragonLordMode", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(ai) + " joy=" + typeof(AIControl).GetField("m_JoystickOverridingAI", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(ai)); }
        foreach (var sp in Object.FindObjectsOfType<Spawnable>()) o.WriteLine("S " + sp.name + " t" + sp.m_Team + " " + sp.transform.position);
        foreach (var th in Object.FindObjectsOfType<Thruster>()) { var sb = new System.Text.StringBuilder(th.name); foreach (var fi in typeof(Thruster).GetFields(System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.Instance)) if (fi.FieldType.IsPrimitive) sb.Append(" " + fi.Name + "=" + fi.GetValue(th)); o.WriteLine(sb.ToString()); break; }
        foreach (var th in Object.FindObjectsOfType<Thruster>()) if (th.name.StartsWith("Dragon")) { var sb = new System.Text.StringBuilder(th.name); foreach (var fi in typeof(Thruster).GetFields(System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.Instance)) if (fi.FieldType.IsPrimitive) sb.Append(" " + fi.Name + "=" + fi.GetValue(th)); o.WriteLine(sb.ToString()); break; }
        var ls = Object.FindObjectOfType<LivesSpawner>(); o.WriteLine("lives " + (ls == null ? "none" : ls.enabled + " " + ls.gameObject.activeInHierarchy));
        PlayerNode n = null; Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref n); o.WriteLine("node " + (n == null ? "null" : n.Metrics.Team + ""));
        foreach (var e in MatchScene.Errors) o.WriteLine(e);
    }
}
