namespace DalviNor.Contracts.Messaging
{
    /// <summary>
    /// Specifies how messages should be sent by the node's <see cref="IAlvaliaMessagingService"/>.
    /// </summary>
    public enum MessageSendMode
    {
        /// <summary>
        /// Sends the message to the local node's message queue. The local message receiving service will then try to process it.
        /// </summary>
        CcrPost,
        /// <summary>
        /// Sends the message directly to the node's transport service.
        /// </summary>
        DirectSend
    }
}
