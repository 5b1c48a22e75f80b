/*
 * Tests the TinyLytics client by reading back the records that ArenaScene.Analytics collects,
 * filtered by user hash. Tests empty the saved user hash in PlayerPrefs before Init, so Init
 * starts without a stored id; the id then lives in the static TinyLytics.UserHash, which every
 * TinyLytics component shares. Through swaps HttpClient's default proxy for a local port that is
 * either closed or gives one canned answer, to stand for an unreachable or misbehaving server. The
 * cases cover registration and how events are recorded, events held back while no id exists, and
 * the warnings that stop sending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using QuadaTix.TinyLytics;
using UnityEngine;
using Xunit;

public class AnalyticsTests : SceneTest
{
    const string Key = "QuadaTixAnalytics_UserHash";

    /// <summary>
    /// Skips the first skip records, so a test can note how many records exist and read only the
    /// ones added later. Of those, it keeps the ones sent under the given user hash, as (action,
    /// key, value).
    /// </summary>
    static List<(string, string, string)> Sent(string id, int skip = 0)
    {
        return ArenaScene.Analytics.Records.Skip(skip).Where(record => record.User == id).Select(record => (record.Action, record.Key, record.Value)).ToList();
    }

    /// <summary>
    /// Emptying the saved hash makes Init register a new user. The id is read back from the static
    /// UserHash, not from this instance.
    /// </summary>
    static string Fresh(TinyLytics analytics)
    {
        PlayerPrefs.SetString(Key, "");
        analytics.Init();
        return TinyLytics.UserHash;
    }

    // Runs the step with the HTTP proxy pointed at a port of this machine that answers the one
    // request with `reply`, or, with no reply, at a closed port.
    static void Through(string reply, Action step)
    {
        // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint to
        // build the proxy address.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var proxy = HttpClient.DefaultProxy;
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        if (reply == null)
        {
            // Stopping at once leaves the port closed, so requests sent through the proxy fail to
            // connect.
            listener.Stop();
        }
        else
        {
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // Reads request lines up to the blank line that ends the headers, then
                    // answers. Content-Length is reply.Length, which matches the byte count only
                    // for ASCII replies.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n" + reply));
                }
            });
        }
        try
        {
            step();
        }
        finally
        {
            // Restores the proxy even if the step throws, so later tests are not routed to this
            // port.
            HttpClient.DefaultProxy = proxy;
            listener.Stop();
        }
    }

    [Fact]
    public void InitRegistersOnceSendsUserdataAndEventsInBase64()
    {
        var analytics = TinyLytics.Instance;
        var id = Fresh(analytics);
        // The value holds characters such as '>' and '?', and the assertions check that it reaches
        // the records unchanged.
        analytics.UserEvent("mode", "1 > 0?");
        Assert.Equal("", PlayerPrefs.GetString(Key));
        analytics.GameplayEvent("kills", 3);
        analytics.PaymentEvent("gold", "EUR", 199);
        Assert.Equal(id, PlayerPrefs.GetString(Key));
        // A second Init, with the hash now saved, keeps the same id instead of registering again.
        analytics.Init();
        Assert.Equal(id, TinyLytics.UserHash);
        var sent = Sent(id);
        Assert.Contains(("userdata", "bootup", "1"), sent);
        Assert.Contains(("userdata", "mode", "1 > 0?"), sent);
        Assert.Contains(("userdata", "version", Application.version), sent);
        Assert.Contains(("userdata", "language", Application.systemLanguage.ToString()), sent);
        Assert.Contains(sent, item => item.Item2 == "hardware" && item.Item3.Contains("\"platform\""));
        Assert.Contains(("data", "kills", "3"), sent);
        // A payment's value joins the currency and the amount with '|'.
        Assert.Contains(("payment", "gold", "EUR|199"), sent);
    }

    [Fact]
    public void WithoutServerEventsWaitForAnIdLatestPerKeyPaymentsDropped()
    {
        var analytics = TinyLytics.Instance;
        PlayerPrefs.SetString(Key, "");
        // The proxy points at a closed port, so registration fails and no user hash is set.
        Through(null, analytics.Init);
        int before = ArenaScene.Analytics.Records.Count;
        analytics.GameplayEvent("score", 1);
        analytics.GameplayEvent("score", 2);
        analytics.PaymentEvent("gold", "EUR", 199);
        analytics.UserEvent("mode", "duel");
        Assert.Equal(before, ArenaScene.Analytics.Records.Count);

        // A second component with RunInEditor and a product hash registers a new id. Because
        // UserHash is static, the first instance can now send under that id too.
        var other = new GameObject("Other").AddComponent<TinyLytics>();
        other.RunInEditor = true;
        other.ProductHash = "arena";
        var id = Fresh(other);
        int registered = ArenaScene.Analytics.Records.Count;
        analytics.GameplayEvent("kills", 3);
        // Skipping the records of other's own registration leaves only what analytics sends on its
        // next event: the new event first, then the held-back ones in order. In that list score
        // appears once, with its later value, and the payment is absent.
        var sent = Sent(id, registered);
        Assert.Equal(new[] { "kills", "score", "bootup", "version", "language", "mode" }, sent.Select(item => item.Item2));
        Assert.Contains(("data", "score", "2"), sent);
    }

    [Fact]
    public void OffEmptyHashAndBadReplyWarnAndSendNothing()
    {
        var analytics = new GameObject("Off").AddComponent<TinyLytics>();
        int before = ArenaScene.Analytics.Records.Count;
        analytics.Init();
        analytics.GameplayEvent("a", 1);
        // Application.isMobilePlatform is false here, so a component without RunInEditor warns and
        // sends nothing.
        Assert.Contains("Warning: Tiny Lytics: SDK is setup to run on mobile devices only", Log.ToString());
        analytics.RunInEditor = true;
        analytics.ProductHash = "";
        analytics.Init();
        Assert.Contains("Warning: Tiny Lytics: Product Hash not set", Log.ToString());
        analytics.GameplayEvent("a", 1);

        analytics.ProductHash = "arena";
        PlayerPrefs.SetString(Key, "");
        // The server answers "ok". Init rejects that as a user hash, so UserHash stays empty.
        Through("ok", analytics.Init);
        Assert.Contains("Warning: TinyLytics UserHash Param defect", Log.ToString());
        Assert.Equal("", TinyLytics.UserHash);
        Assert.Equal(before, ArenaScene.Analytics.Records.Count);
    }
}
