using System;
using System.Configuration;
using System.Threading;

namespace prileVex.Helper
{
    class Program
    {
        static void Main(string[] args)
        {
            // A missing "ConnStr" entry throws NullReferenceException here. A missing "Port"
            // setting converts to 0.
            Global.ConnStr = ConfigurationManager.ConnectionStrings["ConnStr"].ConnectionString;
            int port = Convert.ToInt32(ConfigurationManager.AppSettings["Port"]);

            // A background thread, so the journal writer does not keep the process alive after the
            // listener stops.
            Thread journal = new Thread(FileHelper.QueueWriteFile) { IsBackground = true };
            journal.Start();

            AsynchronousSocketListener.StartListening(port);
        }
    }
}
