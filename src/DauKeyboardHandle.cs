/*
 * Makes F5 reload the page: its raw key-down reloads the browser and is reported as handled, while
 * every other key event returns false and passes on.
 */
using CefSharp;
using System.Windows.Forms;

namespace CefTest
{
    public class DauKeyboardHandle : IKeyboardHandler
    {
        public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            if (type == KeyType.RawKeyDown && windowsKeyCode == (int)Keys.F5)
            {
                browser.Reload();
                return true;
            }
            return false;
        }
    }
}
