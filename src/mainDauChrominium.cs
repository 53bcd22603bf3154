/*
 * Hosts a CefSharp browser in a WinForms window and drives it over two named pipes. On load it
 * creates a server pipe, blocks until a peer connects, initializes CEF, and exposes a script
 * object that forwards page messages over that pipe and waits for a one-line reply. Once the
 * browser is initialized, a background task connects as a client to a second pipe and reads line
 * commands (navigate, run script, bring to front, close, resolution), answering "OK" to each one
 * except a close. Closing the form clears the loop flag, sends a closing notice over the first
 * pipe and closes both pipes.
 */
using CefSharp;
using CefSharp.WinForms;
using System;
using System.Windows.Forms;

using System.IO.Pipes;
using System.IO;
using System.Threading.Tasks;

namespace CefTest
{
    /// <summary>
    /// MainChromin viene avviata lancianto CefTest.exe CEFPIPE CACHEPATH
    /// Viene fatto il setup del rendering engine e viene avviato il pipe server.
    /// </summary>
    public partial class mainDauChrominium : Form
    {
        private ChromiumWebBrowser chromeBrowser;

        private NamedPipeServerStream goingToPro;
        private NamedPipeClientStream fromPro;
        private StreamReader pipeReaderToPro = null;
        private StreamWriter pipeWriterToPro = null;
        /// <summary>
        /// When false, Form1_Load does not wait for a client and handleInit loads a fixed page
        /// itself.
        /// </summary>
        private bool bUsePipes = true;

        /// <summary>
        /// Set by a RESOLUTION command, where 1 turns on body overflow. DAULoadHandler receives a
        /// copy of the value taken at load time, before any command has arrived.
        /// </summary>
        internal int HTMLAutoOverflow = 0;
        private StreamReader pipeReaderfromPro = null;
        private StreamWriter pipeWriterfromPro = null;
        private bool running = true;
        private string pipeName = "DAUCHROMEPIPE";
        private string fromProName = "DAUPROPIPE";
        private string windowName = "DAU";
        private string cachePath = "";


        /// <summary>
        /// With at least two arguments, the first names the outgoing pipe and, with "X" appended,
        /// the incoming pipe. The second is the cache path and an optional third is the title. For
        /// example, {"P1","C:\c"} gives pipeName "P1" and fromProName "P1X". With fewer than two
        /// arguments, the defaults stay.
        /// </summary>
        public mainDauChrominium(string[] args)
        {
            if(args.Length >= 2)
            {
                pipeName = args[0];
                fromProName = args[0] + "X";
                cachePath = args[1];
                if (args.Length > 2)
                    windowName = args[2];
            }        

            InitializeComponent();           
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Allows one instance. It uses message mode on Windows NT and byte mode elsewhere.
            goingToPro = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, Environment.OSVersion.Platform == PlatformID.Win32NT ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            pipeWriterToPro = new StreamWriter(goingToPro);
            pipeReaderToPro = new StreamReader(goingToPro);

            // This blocks the UI thread, so CEF is not initialized and the window does not respond
            // until the peer connects.
            if(bUsePipes)
                goingToPro.WaitForConnection();

            CefSettings settings = new CefSettings();

            if(!string.IsNullOrEmpty(cachePath))
                settings.CachePath = cachePath;

            Cef.EnableHighDPISupport();
            // This must run before any ChromiumWebBrowser is created.
            Cef.Initialize(settings);


            // Set before the RegisterJsObject call below, which uses the legacy binding API.
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            chromeBrowser = new ChromiumWebBrowser("");
            chromeBrowser.Left = 0;
            chromeBrowser.Top = 0;

            // The page's calls share this stream, reader and writer with sendDownloadUltimated and
            // the closing handler.
            chromeBrowser.RegisterJsObject("external2", new DauChromeObject(goingToPro, pipeReaderToPro, pipeWriterToPro));

            this.Controls.Add(chromeBrowser);
            chromeBrowser.Dock = DockStyle.Fill;
            chromeBrowser.KeyboardHandler = new DauKeyboardHandle();
            chromeBrowser.LoadHandler = new DAULoadHandler(HTMLAutoOverflow, this);
            chromeBrowser.DownloadHandler = new DownloadHandler(this);

            chromeBrowser.IsBrowserInitializedChanged += handleInit;
            
            this.Text = windowName;
            
        }

        private void handleInit(object sender, EventArgs e)
        {
            if(!bUsePipes)
                chromeBrowser.Load("https://render.example");

            Action act = new Action(() =>
            {
                // Connect blocks until a server with this name exists on the local machine.
                fromPro = new NamedPipeClientStream(fromProName);

                fromPro.Connect();

                pipeWriterfromPro = new StreamWriter(fromPro);

                pipeReaderfromPro = new StreamReader(fromPro);

                while (running == true)
                {
                    // A null line means the peer closed the pipe, which ends the loop.
                    string i = pipeReaderfromPro.ReadLine();
                    if (i == null)
                        break;

                    // "NAVIGA:" is seven characters long, so "NAVIGA:page.html" loads "page.html".
                    if (i.StartsWith("NAVIGA:"))
                    {
                        chromeBrowser.Load(i.Substring(7));
                    }

                    // These first two checks are independent ifs, so the else-if chain below still
                    // runs for the same line.
                    if(i.StartsWith("EXECUTEJS:"))
                    {
                        chromeBrowser.GetMainFrame().EvaluateScriptAsync(i.Substring(10));
                    }

                    if (i.StartsWith("BRINGTOP:"))
                    {
                        // Invoke runs this on the UI thread. Setting TopMost on and then off
                        // raises the window without keeping it pinned.
                        Invoke(new Action(() =>
                        {
                            TopMost = true;
                            BringToFront();
                            TopMost = false;
                        }));
                    }
                    else if (i.StartsWith("CLOSEME:"))
                    {
                        // The loop exits here without sending "OK".
                        goingToPro.Close();
                        fromPro.Close();
                        Invoke(new Action(Close));
                        break;
                    }
                    else if (i.StartsWith("RESOLUTION:"))
                    {
                        try
                        {
                            // For example, "RESOLUTION:1920X1080X1\tx" becomes "1920X1080X1", and
                            // its third X-separated part, 1, enables overflow. Malformed input
                            // throws, the catch ignores it, and "OK" is still sent.
                            string risoluzione = i.Substring(11).Split('\t')[0];
                            HTMLAutoOverflow = int.Parse(risoluzione.Split('X')[2]);

                            if (HTMLAutoOverflow == 1)
                            {
                                chromeBrowser.GetMainFrame().EvaluateScriptAsync("document.body.style.overflow = 'auto'");
                            }
                        }
                        catch (Exception) { }
                    }

                    // Unrecognized lines are also acknowledged.
                    pipeWriterfromPro.WriteLine("OK");
                    pipeWriterfromPro.Flush();
                }
            });

            // The loop runs on the thread pool, so handleInit returns at once.
            Task tsk = new Task(act);

            tsk.Start();
        }

        /// <summary>
        /// Waits for the peer's one-line reply, which blocks the caller.
        /// </summary>
        public void sendDownloadUltimated(string percorso)
        {
            if (goingToPro != null && goingToPro.IsConnected)
            {
                pipeWriterToPro.WriteLine("DAU:DOWNLOAD:" + percorso);
                pipeWriterToPro.Flush();
                pipeReaderToPro.ReadLine();
            }
        }

        private void MainDauChrominium_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The loop checks this only between lines. Closing fromPro below is what ends a
            // pending ReadLine.
            running = false;
            if (goingToPro != null)
            {
                if (goingToPro.IsConnected)
                {
                    pipeWriterToPro.WriteLine("DAU:CLOSING");
                    pipeWriterToPro.Flush();
                    pipeReaderToPro.ReadLine();
                }

                goingToPro.Close();
            }
            if (fromPro != null)
                fromPro.Close();
        }

        public class DauChromeObject
        {
            private NamedPipeServerStream pipeServerToPro;
            private StreamReader pipeReaderToPro = null;
            private StreamWriter pipeWriterToPro = null;

            public DauChromeObject(NamedPipeServerStream _pipeServer, StreamReader _pipeReader, StreamWriter _pipeWriter)
            {
                pipeServerToPro = _pipeServer;
                pipeReaderToPro = _pipeReader;
                pipeWriterToPro = _pipeWriter;
            }

            /// <summary>
            /// Newlines become \x02 so the message stays on one line for a line-based reader. It
            /// returns "" when the pipe is not connected or the reply is empty.
            /// </summary>
            public string Comunica(string msg)
            {
                if (pipeServerToPro != null && pipeServerToPro.IsConnected)
                {
                    pipeWriterToPro.WriteLine(msg.Replace("\n", "\x02"));
                    pipeWriterToPro.Flush();
                    string dati = pipeReaderToPro.ReadLine();

                    if (!string.IsNullOrEmpty(dati))
                        return dati;
                }

                return "";
            }
        }
    }
}
