using System;
using System.Threading;
using log4net.Config;
using PelvoriaBACnetServerClasses;

namespace PelvoriaBACnetServer
{
    /// <summary>
    /// Start of the PELVORIA BACnet gateway: log4net from PelvoriaBACnetServer.exe.config, the
    /// gateway settings from PelvoriaBACnetServer.exe.xml beside it. Runs until Ctrl+C.
    /// </summary>
    static class Program
    {
        static int Main()
        {
            XmlConfigurator.Configure();
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            PelvoriaGateway.Instance.Start();
            stop.WaitOne();
            return PelvoriaGateway.Instance.Stop();
        }
    }
}
