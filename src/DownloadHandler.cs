/*
 * Saves every download under its suggested file name in the user's temp folder without asking, and
 * passes the full path of each completed item to the window's sendDownloadUltimated.
 */
using CefSharp;
using System.IO;

namespace CefTest
{
    public class DownloadHandler : IDownloadHandler
    {
        private mainDauChrominium finestra;

        public DownloadHandler(mainDauChrominium _finestra)
        {
            finestra = _finestra;
        }

        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            // A disposed callback can no longer be continued, so that download is left alone;
            // false for the second argument means no save dialog.
            if (!callback.IsDisposed)
                callback.Continue(Path.Combine(Path.GetTempPath(), downloadItem.SuggestedFileName), false);
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            // Only an update that reports completion is forwarded, so unfinished progress updates
            // produce nothing.
            if (downloadItem.IsComplete)
                finestra.sendDownloadUltimated(downloadItem.FullPath);
        }
    }
}
