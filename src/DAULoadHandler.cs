/*
 * After each main-frame load, sets the page body's overflow to 'auto' when the window's
 * HTMLAutoOverflow is 1 and 'hidden' otherwise, reading the value afresh at every load.
 */
using CefSharp;

namespace CefTest
{
    public class DAULoadHandler : ILoadHandler
    {
        private mainDauChrominium finestra;

        public DAULoadHandler(int HTMLAutoOverflow, mainDauChrominium _finestra)
        {
            finestra = _finestra;
        }

        public void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs)
        {
            if (frameLoadEndArgs.Frame.IsMain)
                frameLoadEndArgs.Frame.EvaluateScriptAsync("document.body.style.overflow = '" + (finestra.HTMLAutoOverflow == 1 ? "auto" : "hidden") + "'");
        }
    }
}
