// Stand-in for Microsoft SQL Server: a small TDS server over SQLite, for running the service here. It is not the real thing.
// Mono's own System.Data.SqlClient connects to it on 127.0.0.1; each database is one SQLite file in the data folder.
// Usage: SqlServer.exe [--port 1433] [--data ./data] --login user:password [--login ...] [--load DBNAME=script.sql ...]
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStub
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 1433;
            List<string[]> loads = new List<string[]>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(v); break;
                    case "--data": Catalog.DataDir = v; break;
                    case "--login": Catalog.Logins[v.Substring(0, v.IndexOf(':'))] = v.Substring(v.IndexOf(':') + 1); break;
                    case "--load": loads.Add(new string[] { v.Substring(0, v.IndexOf('=')), v.Substring(v.IndexOf('=') + 1) }); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            Catalog.Init();
            foreach (string[] l in loads) Catalog.Run(l[0], System.IO.File.ReadAllText(l[1]), l[1], false);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            Console.Out.Flush();
            for (; ; )
            {
                TcpClient c = listener.AcceptTcpClient();
                Thread t = new Thread(new Session(c).Run);
                t.IsBackground = true;
                t.Start();
            }
        }
    }
}
