/*
 * Lets callers reach the remotable task held by a receiver.
 */
namespace DalviNor.Contracts.CcrExtensions
{
    public interface IRemotableReceiverTask
    {
        IRemotableTask RemotableTask { get; }
    }
}
