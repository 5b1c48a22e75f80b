using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using QuadaTix.TinyLytics;
using UnityEngine;
using Xunit;

public class AnalyticsTests : SceneTest
{
    const string Key = "QuadaTixAnalytics_UserHash";

    static List<(string, string, string)> Sent(string id, int skip = 0)
    {
        return ArenaScene.Analytics.Records.Skip(skip).Where(r => r.User == id).Select(r => (r.Action, r.Key, r.Value)).ToList();
    }

    static void Reply(TinyLytics t, string body, WebExceptionStatus status = 0)
    {
        typeof(TinyLytics).GetMethod("RequestAction", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, new object[] { status, body });
    }

    static string Fresh(TinyLytics t)
    {
        PlayerPrefs.SetString(Key, "");
        t.Init();
        return TinyLytics.UserHash;
    }

    [Fact]
    public void InitRegistersOnceSendsUserdataAndEventsInBase64()
    {
        var t = TinyLytics.Instance;
        var id = Fresh(t);
        t.UserEvent("mode", "duel");
        Assert.Equal("", PlayerPrefs.GetString(Key));
        t.GameplayEvent("kills", 3);
        t.PaymentEvent("gold", "EUR", 199);
        Assert.Equal(id, PlayerPrefs.GetString(Key));
        t.Init();
        Assert.Equal(id, TinyLytics.UserHash);
        var sent = Sent(id);
        Assert.Contains(("userdata", "bootup", "1"), sent);
        Assert.Contains(("userdata", "version", Application.version), sent);
        Assert.Contains(("userdata", "language", Application.systemLanguage.ToString()), sent);
        Assert.Contains(sent, s => s.Item2 == "hardware" && s.Item3.Contains("\"platform\""));
        Assert.Contains(("data", "kills", "3"), sent);
        Assert.Contains(("payment", "gold", "EUR|199"), sent);
    }

    [Fact]
    public void EventsWaitForTheIdLatestPerKeyAndPaymentSavesIt()
    {
        var t = TinyLytics.Instance;
        var id = Fresh(t);
        typeof(TinyLytics).GetProperty("UserHash").SetValue(null, "");
        int n = ArenaScene.Analytics.Records.Count;
        t.GameplayEvent("score", 1);
        t.GameplayEvent("score", 2);
        t.PaymentEvent("gold", "EUR", 199);
        t.UserEvent("mode", "duel");
        Reply(t, "", WebExceptionStatus.Timeout);
        Assert.Equal(n, ArenaScene.Analytics.Records.Count);
        Reply(t, "{\"user\":\"" + id + "\"}");
        var sent = Sent(id, n);
        Assert.Equal(new[] { "hardware", "score", "mode" }, sent.Select(s => s.Item2));
        Assert.Contains(("data", "score", "2"), sent);
        t.PaymentEvent("gold", "EUR", 199);
        Assert.Equal(id, PlayerPrefs.GetString(Key));
    }

    [Fact]
    public void OffEmptyHashAndBadReplyWarnAndSendNothing()
    {
        var t = new GameObject("T").AddComponent<TinyLytics>();
        int n = ArenaScene.Analytics.Records.Count;
        t.Init();
        t.GameplayEvent("a", 1);
        Assert.Contains("Warning: Tiny Lytics: SDK is setup to run on mobile devices only", Log.ToString());
        t.RunInEditor = true;
        t.ProductHash = "";
        t.Init();
        Assert.Contains("Warning: Tiny Lytics: Product Hash not set", Log.ToString());
        t.GameplayEvent("a", 1);
        Assert.Equal(n, ArenaScene.Analytics.Records.Count);
        var id = TinyLytics.UserHash;
        Reply(t, "ok");
        Assert.Contains("Warning: TinyLytics UserHash Param defect", Log.ToString());
        Assert.Equal(id, TinyLytics.UserHash);
    }
}
