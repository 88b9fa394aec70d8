/*
 * A CCR receiver that listens on a port and runs a clone of a remotable task.
 */
using Microsoft.Ccr.Core;
using DalviNor.Contracts.CcrExtensions;

namespace DalviNor.Core.CcrWiring.CcrRemote
{
    internal class RemotableReceiverTask : Receiver, IRemotableReceiverTask
    {
        /// <summary>
        /// Only Parallel mode sets the base receiver's concurrent flag.
        /// </summary>
        public RemotableReceiverTask (MessageTransferMode transferMode, IPort port, RemotableTask task)
            : base(transferMode==MessageTransferMode.Parallel,(IPortReceive)port,(ITask)task.PartialClone(port,transferMode))
        {
        }

        /// <summary>
        /// Returns the cloned task, not the task passed in.
        /// </summary>
        public IRemotableTask RemotableTask { get { return (IRemotableTask)UserTask; } }
    }
}
