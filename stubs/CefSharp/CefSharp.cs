// Stand-in for CefSharp (Chromium): no drawing; a page is a Jint engine with the registered objects and document.body.style.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp
{
    public class CefSettings { public string CachePath { get; set; } }
    public static class CefSharpSettings { public static bool LegacyJavascriptBindingEnabled { get; set; } }
    public static class Cef
    {
        public static void EnableHighDPISupport() { }
        /// <summary>
        /// Initialize and EnableHighDPISupport do nothing in this stub, and Initialize always
        /// returns true, whereas CefSharp starts Chromium and returns false when that fails.
        /// </summary>
        public static bool Initialize(CefSettings settings) { return true; }
    }
    public interface IWebBrowser { }
    public interface IBrowser { void Reload(); }
    public interface IFrame
    {
        bool IsMain { get; }
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }
    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }
    public class FrameLoadEndEventArgs : EventArgs { public IFrame Frame { get; set; } }
    public interface ILoadHandler { void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs); }
    public enum KeyType { RawKeyDown }
    public enum CefEventFlags { None }
    public interface IKeyboardHandler { bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey); }
    public class DownloadItem
    {
        public string SuggestedFileName { get; set; }
        public string FullPath { get; set; }
        public bool IsComplete { get; set; }
    }
    public interface IBeforeDownloadCallback
    {
        bool IsDisposed { get; }
        void Continue(string downloadPath, bool showDialog);
    }
    public interface IDownloadItemCallback { }
    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser, IFrame
    {
        private string address;
        private Jint.Engine page;
        private Dictionary<string, object> objects = new Dictionary<string, object>();

        public ILoadHandler LoadHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public event EventHandler IsBrowserInitializedChanged;
        /// <summary>
        /// In this stub the browser is its own only frame, so IsMain is always true; in CefSharp a
        /// subframe gives false.
        /// </summary>
        public bool IsMain { get { return true; } }

        public ChromiumWebBrowser(string address) { this.address = address; }

        public void RegisterJsObject(string name, object objectToBind) { objects[name] = objectToBind; }

        public IFrame GetMainFrame() { return this; }

        public void Reload() { Load(address); }

        /// <summary>
        /// This stub downloads synchronously and runs the handlers before Load returns, and
        /// EvaluateScriptAsync gives an already finished task; in CefSharp both work
        /// asynchronously.
        /// </summary>
        public void Load(string url)
        {
            address = url;
            var client = new WebClient();
            byte[] bytes = client.DownloadData(url);
            if (client.ResponseHeaders["Content-Type"].StartsWith("text/html") || url.EndsWith(".htm") || url.EndsWith(".html"))
            {
                page = new Jint.Engine();
                foreach (var o in objects) page.SetValue(o.Key, o.Value);
                page.Execute("var document = { body: { style: {} } }");
                LoadHandler?.OnFrameLoadEnd(this, new FrameLoadEndEventArgs { Frame = this });
                return;
            }
            var item = new DownloadItem { SuggestedFileName = Path.GetFileName(new Uri(url).LocalPath) };
            var callback = new Download { Item = item, Bytes = bytes };
            DownloadHandler.OnBeforeDownload(this, this, item, callback);
            DownloadHandler.OnDownloadUpdated(this, this, item, callback);
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            var response = new JavascriptResponse();
            try
            {
                response.Result = page.Execute(script).GetCompletionValue().ToObject();
                response.Success = true;
            }
            catch (Exception e) { response.Message = e.Message; }
            return Task.FromResult(response);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            BeginInvoke(new Action(() => IsBrowserInitializedChanged?.Invoke(this, e)));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            KeyboardHandler?.OnKeyEvent(this, this, KeyType.RawKeyDown, (int)e.KeyCode, 0, CefEventFlags.None, false);
        }

        private class Download : IBeforeDownloadCallback, IDownloadItemCallback
        {
            public DownloadItem Item;
            public byte[] Bytes;
            public bool IsDisposed { get { return false; } }

            public void Continue(string downloadPath, bool showDialog)
            {
                File.WriteAllBytes(downloadPath, Bytes);
                Item.FullPath = downloadPath;
                Item.IsComplete = true;
            }
        }
    }
}
