// Stand-in for the application server: starts StandInServer on the port given and runs until stopped.
using System;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = new StandInServer().Start(int.Parse(args[0]));
            Console.WriteLine("Listening on net.tcp://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
