// Stand-in for the socket server DotNetRemoting.AsyncSockServer: a TCP server whose messages are
// a 4-byte little-endian length and then that many bytes; its events reach the control's UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace DotNetRemoting
{
    public enum status
    {
        CLIENTCONNECTED,
        CLIENTDISCONNECTED,
        BUF_FULL
    }

    public class StatusMessage
    {
        public status Status;
        public int ClientID;

        public override string ToString()
        {
            return Status + ", client " + ClientID;
        }
    }

    public delegate void StatusMessageRx(StatusMessage sm);
    public delegate void DataRxDelegate(int ClientID, byte[] Data);

    public class AsyncSockServer
    {
        /// <summary>
        /// The longest message taken; a longer one is reported as BUF_FULL and ends the connection.
        /// </summary>
        private const int MaxMessage = 1000000;

        public event StatusMessageRx StatEvent;
        public event DataRxDelegate DataRxEvent;

        private Control _Control;
        private TcpListener _Listener;
        private Dictionary<int, TcpClient> _Clients = new Dictionary<int, TcpClient>();
        private int _LastId;

        public AsyncSockServer(Control control)
        {
            _Control = control;
        }

        public void StartServer(int port)
        {
            _Listener = new TcpListener(IPAddress.Loopback, port);
            _Listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _Listener.Start();
            Thread t = new Thread(Accept);
            t.IsBackground = true;
            t.Start();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client = _Listener.AcceptTcpClient();
                int id;
                lock (_Clients)
                {
                    id = ++_LastId;
                    _Clients[id] = client;
                }
                Thread t = new Thread(() => Serve(id, client));
                t.IsBackground = true;
                t.Start();
            }
        }

        private void Serve(int id, TcpClient client)
        {
            Report(status.CLIENTCONNECTED, id);
            try
            {
                BinaryReader reader = new BinaryReader(client.GetStream());
                while (true)
                {
                    int length = reader.ReadInt32();
                    if (length < 0 || length > MaxMessage)
                    {
                        Report(status.BUF_FULL, id);
                        break;
                    }
                    byte[] data = reader.ReadBytes(length);
                    if (data.Length < length) break;
                    DataRxDelegate handler = DataRxEvent;
                    if (handler != null)
                        _Control.Invoke(handler, new object[] { id, data });
                }
            }
            catch (Exception)
            {
            }
            lock (_Clients)
                _Clients.Remove(id);
            client.Close();
            Report(status.CLIENTDISCONNECTED, id);
        }

        private void Report(status s, int id)
        {
            StatusMessageRx handler = StatEvent;
            StatusMessage sm = new StatusMessage();
            sm.Status = s;
            sm.ClientID = id;
            if (handler != null)
                _Control.Invoke(handler, new object[] { sm });
        }

        public void Send(int ClientID, byte[] data)
        {
            TcpClient client;
            lock (_Clients)
                if (!_Clients.TryGetValue(ClientID, out client)) return;
            byte[] message = new byte[data.Length + 4];
            BitConverter.GetBytes(data.Length).CopyTo(message, 0);
            data.CopyTo(message, 4);
            client.GetStream().Write(message, 0, message.Length);
        }

        public int[] GetClientsIDs()
        {
            lock (_Clients)
                return new List<int>(_Clients.Keys).ToArray();
        }
    }
}
