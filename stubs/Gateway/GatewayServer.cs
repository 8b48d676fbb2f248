// Stand-in for the speech gateway the SDK connects to: a TCP server on 127.0.0.1 that speaks XMode
// (COP session set-up, BCP requests, VAP audio) as the client code builds and parses it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Gateway
{
    public class GatewayServer
    {
        private readonly TcpListener listener;
        private readonly byte[] appKey;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public GatewayServer(int port, byte[] appKey)
        {
            this.appKey = appKey;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        /// <summary>Closes every session's connection, as a network failure would.</summary>
        public void DropClients()
        {
            lock (clients)
            {
                clients.ForEach(c => c.Close());
                clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    Thread session = new Thread(new GatewaySession(client, appKey).Run);
                    session.IsBackground = true;
                    session.Start();
                }
            }
            catch (SocketException)
            {
                // listener stopped
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public static int Main(string[] args)
        {
            int port = -1;
            string key = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--app-key") key = args[i + 1];
            }
            if (port <= 0 || port > short.MaxValue || key == null)
            {
                Console.Error.WriteLine("usage: Gateway --port N (1-32767) --app-key KEY");
                return 2;
            }
            GatewayServer server = new GatewayServer(port, Encoding.UTF8.GetBytes(key));
            server.Start();
            Console.WriteLine("gateway listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
