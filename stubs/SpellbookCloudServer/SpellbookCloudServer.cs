// Stands in for the Spellbook Cloud service: its client port on 127.0.0.1, and a web page for the game's internet check.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUtility.Shared.Logging;

namespace Spellbook.Cloud.Server
{
    /// <summary>
    /// Accepts cloud clients on one port (a session each, all served by one SbCloudMemoryServer) and
    /// answers any HTTP GET on the other with 200. Port 0 takes a free port; the address is 127.0.0.1
    /// unless another loopback address is given (tests use one apart from a stand-in a person runs).
    /// </summary>
    public class SpellbookCloudServer
    {
        private readonly TcpListener _listener;
        private readonly TcpListener _httpListener;
        private readonly List<SbCloudServerSession> _sessions = new List<SbCloudServerSession>();
        private readonly ISpellbookLogger _logger = new SpellbookNullLogger();

        public SbCloudMemoryServer Cloud { get; private set; }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public int HttpPort
        {
            get { return ((IPEndPoint)_httpListener.LocalEndpoint).Port; }
        }

        public SpellbookCloudServer(int port, int httpPort, IPAddress address = null)
        {
            Cloud = new SbCloudMemoryServer();
            _listener = new TcpListener(address ?? IPAddress.Loopback, port);
            _httpListener = new TcpListener(address ?? IPAddress.Loopback, httpPort);
        }

        public void Start()
        {
            _listener.Start();
            _httpListener.Start();
            new Thread(() => Accept(_listener, socket =>
            {
                lock (_sessions)
                {
                    _sessions.RemoveAll(s => !s.IsConnected);
                    _sessions.Add(new SbCloudServerSession(_logger, socket, Cloud));
                }
            })) { IsBackground = true }.Start();
            new Thread(() => Accept(_httpListener, AnswerHttp)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            _httpListener.Stop();
            lock (_sessions)
            {
                foreach (SbCloudServerSession session in _sessions)
                    session.Disconnect("Server stopped");
                _sessions.Clear();
            }
        }

        /// <summary>
        /// Hands each accepted socket on in the background until the listener is stopped.
        /// </summary>
        private static void Accept(TcpListener listener, Action<Socket> accepted)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        accepted(socket);
                    }
                    catch (Exception)
                    {
                        socket.Close();
                    }
                });
            }
        }

        private static void AnswerHttp(Socket socket)
        {
            using (socket)
            {
                byte[] buffer = new byte[4096];
                StringBuilder request = new StringBuilder();
                int read;
                while (!request.ToString().Contains("\r\n\r\n") && (read = socket.Receive(buffer)) > 0)
                    request.Append(Encoding.ASCII.GetString(buffer, 0, read));
                socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK"));
                socket.Shutdown(SocketShutdown.Both);
            }
        }
    }
}
