using System.ServiceModel;
using DalviNor.Contracts.Service;

namespace DalviNor.Contracts.Transport
{
    /// <summary>
    /// Receives <see cref="AlvaliaMessage"/> objects from local or remote nodes.
    /// </summary>
    public interface IAlvaliaMessageReceiverService : IAlvaliaService
    {
        /// <summary>
        /// Receives an <see cref="AlvaliaMessage"/> from a local or remote node.
        /// </summary>
        /// <param name="msg">The <see cref="AlvaliaMessage"/> instance that was sent.</param>
        /// <param name="remoteAddress">The remote address of the sending node.</param>
        /// <param name="commService">A reference to the transport with which the <see cref="AlvaliaMessage"/> was received. Useful if you want to send a reply.</param>
        void MessageReceived(AlvaliaMessage msg, string remoteAddress, IAlvaliaTransportService commService);
    }
}
