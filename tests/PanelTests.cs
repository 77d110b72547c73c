/*
 * Tests the panel host by feeding scripted page messages through standard input and pumping the
 * WinForms message loop until the callback has seen them or five seconds pass. Open records each
 * panel's handle so Dispose can close it after the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Bradelia;
using Xunit;

// Each line of a test's input is one message the page posts: "<source URI> <message>".
public class PanelTests : IDisposable
{
    private const string Origin = "https://app.plancloud.example";
    private const string Page = Origin + "/clients/cad/index.html?ClientMode=Cadwork&ClientVersion=1.0.0";
    private IntPtr _hwnd;

    private IntPtr Open(string input, Action<string> onViewpoint)
    {
        Console.SetIn(new StringReader(input));
        return _hwnd = BradeliaHost.CreatePanel(onViewpoint);
    }

    private static void PumpUntil(Func<bool> done)
    {
        // Each pass checks the condition, then pumps pending messages and sleeps 10 ms. The
        // deadline makes a missing message fail an assertion instead of hanging.
        for (var end = DateTime.Now.AddSeconds(5); !done() && DateTime.Now < end; Thread.Sleep(10))
            Application.DoEvents();
    }

    /// <summary>
    /// FromHandle yields null once the handle maps to no live control, as after the first test
    /// disposes its panel.
    /// </summary>
    public void Dispose() => Control.FromHandle(_hwnd)?.Dispose();

    [Fact]
    public void LivePanelIsReusedAndDisposedPanelIsRebuilt()
    {
        var first = new List<string>();
        var second = new List<string>();
        var hwnd = Open(Origin + " one\n", first.Add);
        // A second call while the panel is alive returns the same handle, and only the first
        // callback gets messages.
        Assert.Equal(hwnd, BradeliaHost.CreatePanel(second.Add));
        PumpUntil(() => first.Count > 0);
        Assert.Equal(new[] { "one" }, first);
        Assert.Empty(second);

        Control.FromHandle(hwnd).Dispose();
        // After disposal, a fresh panel is built that reads the new input and uses the new
        // callback.
        Open(Origin + " two\n", second.Add);
        PumpUntil(() => second.Count > 0);
        Assert.Equal(new[] { "two" }, second);
    }

    [Fact]
    public void PanelOpensAppWithPerUserDataFolder()
    {
        var dataHome = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);    // where Mono puts local app data
        var panel = Control.FromHandle(Open("", m => { }));
        Assert.True(Directory.Exists(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bradelia", "Cadwork")));
        Assert.Equal(Page, panel.Controls[0].Text);
        Directory.Delete(dataHome, true);
    }

    [Fact]
    public void OnlyNonEmptyMessagesFromAllowedOriginReachCallbackUnchangedOnUiThread()
    {
        var got = new List<string>();
        var threads = new List<int>();
        // Only the first and last lines should arrive. Another host, a host merely starting with
        // the origin, and an empty message are dropped. Scheme and host match case-insensitively,
        // and " b " keeps its spaces.
        Open(Page + " {\"a\":1}\n"
            + "https://other.example/ x\n"
            + Origin + ".other.test/ y\n"
            + Origin + "/ \n"
            + "HTTPS://App.PlanCloud.Example/sites/a  b \n",
            m => { got.Add(m); threads.Add(Thread.CurrentThread.ManagedThreadId); });
        PumpUntil(() => got.Count >= 2);
        Assert.Equal(new[] { "{\"a\":1}", " b " }, got);
        // Delivery must happen on the test thread, which runs the pump.
        Assert.All(threads, t => Assert.Equal(Thread.CurrentThread.ManagedThreadId, t));
    }

    [Fact]
    public void ThrowingCallbackDoesNotStopNextMessage()
    {
        var got = new List<string>();
        Open(Origin + " first\n" + Origin + " second\n",
            m => { got.Add(m); if (m == "first") throw new InvalidOperationException(); });
        PumpUntil(() => got.Count >= 2);
        Assert.Equal(new[] { "first", "second" }, got);
    }
}
