/*
 * Sends framed messages over a TCP connection to one remote address. The constructor reuses a
 * connection the server already holds for that address; otherwise it opens one, runs the
 * authentication handshake when a key is set, and hands the socket to the server as a receiver.
 * Send serializes through TransferHelper and writes to the stream, and Close releases only
 * connections that this object opened.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using DalviNor.Contracts.Exceptions;
using DalviNor.Contracts.Logging;
using DalviNor.Contracts.Transport;
using DalviNor.Transport.Sockets.Auth;
using DalviNor.Transport.Sockets.Auth.Contract;
using MessagingAlvaliaMessage=DalviNor.Contracts.Transport.AlvaliaMessage;

namespace DalviNor.Transport.Sockets
{
    class TCPClient : IDisposable
    {
        private readonly IAlvaliaLogger log;
        private readonly TransferHelper transferHelper;
        private readonly TcpClient client;
        /// <summary>
        /// True when the connection came from the server; such a connection is left open by Close.
        /// </summary>
        private readonly bool clientManagedByServer;
        private readonly NetworkStream sendStream;
        private DateTime lastSendTime = DateTime.Now;

        public TCPClient(TCPServer server, string remoteAddress, SecuritySettings securitySettings, IAlvaliaLogger log)
        {
            this.log = log;
            client = server.GetActiveTcpClient(remoteAddress);
            clientManagedByServer = client != null;
            if (!clientManagedByServer)
            {
                client = GetTcpClient(remoteAddress);
                AuthenticateTcpClient(client, securitySettings);
                // The server gets a callback that refreshes lastSendTime, so whenever the server
                // invokes it the connection also counts as active.
                server.AddReceiver(client, () => lastSendTime = DateTime.Now);
            }
            sendStream = client.GetStream();
            transferHelper = new TransferHelper();
        }

        /// <summary>
        /// Time of the last send or server callback, starting at construction time.
        /// </summary>
        public DateTime LastSendTime { get { return lastSendTime; } }

        public void Send(MessagingAlvaliaMessage msg, string destAddress, string localAddress)
        {
            // The local address is written into the frame as the sender address that the receiving
            // side reads back.
            byte[] data = transferHelper.Convert(msg, localAddress);
            sendStream.Write(data, 0, data.Length);
            lastSendTime = DateTime.Now;
        }

        public void Close()
        {
            if (clientManagedByServer) return;
            client.Client.Close();
            client.Close();
        }

        public void Dispose()
        {
            Close();
        }

        private static TcpClient GetTcpClient(string remoteAddress)
        {
            // The address must split into exactly two parts at ':'; "host:9000" works, while an
            // address with more colons is rejected and a non-numeric port makes Convert.ToInt32
            // throw.
            string[] addressParts = remoteAddress.Split(new[] { ':' });
            if (addressParts.Length != 2) throw new AlvaliaCommunicationException("Address \"" + remoteAddress + "\" is invalid - address must be in the format hostname:port or ipaddress:port!");
            string ipaddress = addressParts[0];
            int port = Convert.ToInt32(addressParts[1]);
            TcpClient retVal = new TcpClient();
            // The host name is resolved through DNS and Connect tries the returned addresses for
            // that port.
            retVal.Connect(System.Net.Dns.GetHostAddresses(ipaddress), port);
            return retVal;
        }

        private void AuthenticateTcpClient(TcpClient client, SecuritySettings securitySettings)
        { //wir müssen uns am Server authentifizieren
            // Without an authentication key the handshake is skipped and the connection is used as
            // is.
            if (securitySettings.AuthenticationKey == null) return;
            var check = DoClientHandshake.CreateDefaultInstance();
            check.Inject(securitySettings);
            var evt = new ManualResetEvent(false);
            bool connectionValid = false;
            check.Out_AuthenticatedConnection += a =>
                        {
                            connectionValid = true;
                            evt.Set();
                        };
            check.Out_InvalidConnection += a => evt.Set();
            log.Debug("Starting TCP connection handshake");
            check.In_Connection(client);
            // The wait is twice the server's close delay: for example, 5 seconds gives 10000 ms;
            // the handshake counts as failed if neither event fires by then.
            evt.WaitOne(securitySettings.SecondsAfterInvalidConnectionIsClosed*2*1000);
            if (!connectionValid)
            {
                log.Debug("TCP connection handshake invalid!");
                // The endpoint is read before closing so it can still be named in the exception.
                string clientAddress = client.Client.RemoteEndPoint.ToString();
                client.Client.Close();
                client.Close();
                throw new AlvaliaCommunicationException("Connection to " + clientAddress + " could not be authenticated.");
            }
            log.Debug("TCP connection handshake successful");
        }
    }
}
