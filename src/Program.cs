/*
 * Runs a single mainDauChrominium window, built from the command-line arguments, as the
 * application.
 */
using System;
using System.Windows.Forms;

namespace CefTest
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new mainDauChrominium(args));
        }
    }
}
