using System;
using System.Collections.Generic;
using Microsoft.Ccr.Core;

namespace DalviNor.Security.Basic
{
    /// <summary>
    /// Represents information associated to a dispatcher worker-based service session.
    /// </summary>
    class WorkerSessionInfo
    {
        private readonly List<Type> allowedMessageTypes;

        /// <summary>
        /// Initializes a new <see cref="WorkerSessionInfo"/>.
        /// </summary>
        /// <param name="worker">A port that represents the service session participation of a worker instance.</param>
        /// <param name="allowedMessageTypes">The list of allowed message types that the worker can submit.</param>
        public WorkerSessionInfo(IPort worker, List<Type> allowedMessageTypes)
        {
            Worker = worker;
            // The list is kept as passed, not copied. It must not be null: both branches below
            // read its Count.
            this.allowedMessageTypes = allowedMessageTypes;
            // Full access depends only on counts. A port set with 3 ports and 3 allowed types
            // qualifies. A plain port (including a null worker) qualifies with exactly 1 type.
            HasFullAccess = ((worker as IPortSet != null)
                                     && allowedMessageTypes.Count == (worker as IPortSet).Ports.Count
                             || ((worker as IPortSet == null) && allowedMessageTypes.Count == 1));
        }

        /// <summary>
        /// Gets a value that indicates whether the worker has full access to the service and is able to submit any
        /// kind of messages.
        /// </summary>
        public bool HasFullAccess { get; private set; }

        /// <summary>
        /// Gets the port to use to submit data to this worker.
        /// </summary>
        public IPort Worker { get; private set; }

        /// <summary>
        /// Gets whether the worker is allowed to submit a message of the given type.
        /// </summary>
        /// <param name="messageType">The message type to check.</param>
        public bool IsAllowed(Type messageType)
        {
            if (HasFullAccess)
            {
                return true;
            }

            // Exact type matches are checked before the assignability pass.
            foreach (Type type in allowedMessageTypes)
            {
                if (messageType == type)
                {
                    return true;
                }
            }

            foreach (Type currentType in allowedMessageTypes)
            {
                // A message whose type derives from or implements an allowed type is also allowed.
                if (currentType.IsAssignableFrom(messageType))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
