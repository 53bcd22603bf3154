// Stand-in for Pro, the host program: starts CefTest.exe PIPE CACHEPATH TITLE, sends each line of stdin as a command, prints what comes back.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;

static class Pro
{
    static void Main(string[] args)
    {
        Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CefTest.exe"), "\"" + string.Join("\" \"", args) + "\"");
        var daFinestra = new NamedPipeClientStream(args[0]);
        daFinestra.Connect();
        var comandi = new NamedPipeServerStream(args[0] + "X");
        comandi.WaitForConnection();
        new Thread(() =>
        {
            var reader = new StreamReader(daFinestra);
            var writer = new StreamWriter(daFinestra);
            string msg;
            while ((msg = reader.ReadLine()) != null)
            {
                Console.WriteLine(msg);
                writer.WriteLine(msg.StartsWith("DAU:") ? "OK" : msg);
                writer.Flush();
            }
        }) { IsBackground = true }.Start();
        var risposte = new StreamReader(comandi);
        var writerComandi = new StreamWriter(comandi);
        string cmd;
        while ((cmd = Console.ReadLine()) != null)
        {
            writerComandi.WriteLine(cmd);
            writerComandi.Flush();
            Console.WriteLine(risposte.ReadLine());
        }
    }
}
