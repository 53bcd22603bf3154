/*
 * Runs the window on its own STA thread and drives it over two named pipes the way the host does.
 * Commands go out on the pipe whose name ends in X, and each one gets one reply line. Messages
 * that the window raises arrive on the other pipe, and each must be answered. Dispose closes the
 * window through its own thread and expects DAU:CLOSING before the thread ends.
 */
using CefSharp;
using CefSharp.WinForms;
using CefTest;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class FinestraTests : IDisposable
{
    private mainDauChrominium finestra;
    private Thread thread;
    private StreamReader daFinestra, risposte;
    private StreamWriter aFinestra, comandi;
    /// <summary>
    /// The name ends in .html, so the stub's Load opens it as a page; the constructor writes a
    /// minimal document there.
    /// </summary>
    private string pagina = new Uri(Path.GetTempFileName() + ".html").AbsoluteUri;

    public FinestraTests()
    {
        // Any cross-thread use of a control now throws, so a window that touches its controls off
        // its UI thread fails instead of passing by chance.
        Control.CheckForIllegalCrossThreadCalls = true;
        // A new GUID in the name keeps each test's pipes apart from those of other instances.
        string pipe = "T" + Guid.NewGuid().ToString("N");
        File.WriteAllText(new Uri(pagina).LocalPath, "<html></html>");
        thread = new Thread(() => { finestra = new mainDauChrominium(new[] { pipe, Path.GetTempPath(), "Titolo" }); Application.Run(finestra); }) { IsBackground = true };
        // WinForms needs an STA thread, and the apartment state has to be set before Start.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // Blocks until the window has opened its end of this pipe; only then does the test accept
        // the window on the X pipe.
        var client = new NamedPipeClientStream(pipe);
        client.Connect();
        daFinestra = new StreamReader(client);
        aFinestra = new StreamWriter(client) { AutoFlush = true };
        var server = new NamedPipeServerStream(pipe + "X");
        server.WaitForConnection();
        risposte = new StreamReader(server);
        comandi = new StreamWriter(server) { AutoFlush = true };
    }

    /// <summary>
    /// Writes one command and blocks for its single reply; a command that makes the window send
    /// messages is written directly instead, and its reply is read after those messages are
    /// answered.
    /// </summary>
    private string Comando(string cmd)
    {
        comandi.WriteLine(cmd);
        return risposte.ReadLine();
    }

    /// <summary>
    /// The answer text goes back to the window; in EseguiJsEComunica, 'da Pro' becomes the return
    /// value of the inner Comunica call.
    /// </summary>
    private string Messaggio(string risposta)
    {
        string msg = daFinestra.ReadLine();
        aFinestra.WriteLine(risposta);
        return msg;
    }

    private ChromiumWebBrowser Browser => (ChromiumWebBrowser)finestra.Controls[0];

    /// <summary>
    /// Result does not wait here, because the stub's EvaluateScriptAsync returns a finished task;
    /// the script runs on the test thread.
    /// </summary>
    private string Overflow() => (string)Browser.GetMainFrame().EvaluateScriptAsync("document.body.style.overflow").Result.Result;

    public void Dispose()
    {
        // This is skipped once the thread has ended, for example after Closeme, or on the second
        // call after BringTopEChiusura; Close goes through BeginInvoke because the form belongs to
        // the other thread.
        if (thread.IsAlive)
        {
            finestra.BeginInvoke(new Action(finestra.Close));
            Assert.Equal("DAU:CLOSING", Messaggio("OK"));
            Assert.True(thread.Join(10000));
        }
    }

    [Fact]
    public void AvvioENaviga()
    {
        Assert.Equal("Titolo", finestra.Text);
        Assert.Equal("OK", Comando("NAVIGA:" + pagina));
        Assert.Equal("hidden", Overflow());
    }

    [Fact]
    public void EseguiJsEComunica()
    {
        Comando("NAVIGA:" + pagina);
        comandi.WriteLine("EXECUTEJS:external2.Comunica(external2.Comunica('a\\nb') + '!')");
        Assert.Equal("a\u0002b", Messaggio("da Pro"));
        Assert.Equal("da Pro!", Messaggio(""));
        Assert.Equal("OK", risposte.ReadLine());
    }

    [Fact]
    public void Risoluzione()
    {
        Comando("NAVIGA:" + pagina);
        // Without a third X part the overflow stays hidden, and a trailing 1 makes it auto; the
        // value survives the next NAVIGA because the load handler reads it at every load.
        Assert.Equal("OK", Comando("RESOLUTION:800X600\tx"));
        Assert.Equal("hidden", Overflow());
        Assert.Equal("OK", Comando("RESOLUTION:800X600X1\tx"));
        Assert.Equal("auto", Overflow());
        Comando("NAVIGA:" + pagina);
        Assert.Equal("auto", Overflow());
    }

    [Fact]
    public void F5Ricarica()
    {
        Comando("NAVIGA:" + pagina);
        // A marker value: F6 leaves it in place, while F5 reloads the page and brings the default
        // hidden back.
        Browser.GetMainFrame().EvaluateScriptAsync("document.body.style.overflow = 'scroll'");
        Assert.False(Browser.KeyboardHandler.OnKeyEvent(Browser, Browser, KeyType.RawKeyDown, (int)Keys.F6, 0, CefEventFlags.None, false));
        Assert.Equal("scroll", Overflow());
        Assert.True(Browser.KeyboardHandler.OnKeyEvent(Browser, Browser, KeyType.RawKeyDown, (int)Keys.F5, 0, CefEventFlags.None, false));
        Assert.Equal("hidden", Overflow());
    }

    [Fact]
    public void Download()
    {
        // A .txt file, so the stub's Load sends it to the download handler instead of opening it.
        string file = Path.GetFullPath(Guid.NewGuid() + ".txt");
        File.WriteAllText(file, "dati");
        comandi.WriteLine("NAVIGA:" + new Uri(file).AbsoluteUri);
        string percorso = Path.Combine(Path.GetTempPath(), Path.GetFileName(file));
        // The DOWNLOAD message comes before the window's reply to NAVIGA.
        Assert.Equal("DAU:DOWNLOAD:" + percorso, Messaggio("OK"));
        Assert.Equal("OK", risposte.ReadLine());
        Assert.Equal("dati", File.ReadAllText(percorso));
    }

    [Fact]
    public void BringTopEChiusura()
    {
        Assert.Equal("OK", Comando("BRINGTOP:"));
        Dispose();
    }

    [Fact]
    public void Closeme()
    {
        // No reply is read; the window thread ending is the check, and Dispose then has nothing
        // left to close.
        comandi.WriteLine("CLOSEME:");
        Assert.True(thread.Join(10000));
    }
}
