using Microsoft.Ccr.Core;
using DalviNor.Communication;
using DalviNor.Contracts.MetaCommunication;
using DalviNor.Network;
using DalviNor.Util;
using System;
using System.Xml.Serialization;

namespace DalviNor.Contracts.Messaging {
    //--------------------------------------------------------------------------------
    /// <summary>
    /// This class represents the messages to send over the network
    /// </summary>
    public class MessageToSend {
        /// <value>Network address to send the message to</value>
        public string RemoteAddress { get; private set; }

        /// <value>Identifier for the communication service managing the comm channel</value>
        public string CommServiceName { get; private set; }

        /// <value>The current causality context (vector time)</value>
        public CausalityContext Context { get; private set; }

        /// <value>Messages to send (must be serializable)</value>
        public RemoteMessage Data { get; private set; }

        /// <value>External port to report an error while sending the message</value>
        public Port<Exception> CommErrorPort { get; private set; }

        /// <value>External port to acknowledge the successful message sending</value>
        public Port<Ack> CommAckPort { get; private set; }

        /// <summary>Creates a new instance of message to send</summary>
        /// <param name="remoteAddress">The remote address</param>
        /// <param name="commServiceName">The communication service name</param>
        /// <param name="context">The current causality context</param>
        /// <param name="data">Data to be sent (should be serializable)</param>
        /// <param name="commErrorPort">A port to report any error</param>
        /// <param name="commAckPort">A port to acknowledge the successful sending</param>
        public MessageToSend (string remoteAddress, string commServiceName, CausalityContext context, RemoteMessage data,
            Port<Exception> commErrorPort, Port<Ack> commAckPort) {
            // Arguments are stored as given with no null checks, so a null address, service name,
            // payload or port only shows up when the message is used later. The setters are
            // private and nothing else here assigns them, so every value stays fixed once the
            // message is built.
            RemoteAddress = remoteAddress;
            CommServiceName = commServiceName;
            Context = context;
            Data = data;
            // The ports are kept as references, so anything posted to them reaches the caller's
            // own receivers.
            CommErrorPort = commErrorPort;
            CommAckPort = commAckPort;
        }
    }
}
