/*
 * A serializable, mutable holder pairing a DiscoveryResult with a worker address string.
 */
using System;

namespace DalviNor.Discovery
{
    [Serializable]
    public class DiscoveryResponse
    {
        public DiscoveryResult Result { get; set; }
        public string WorkerAddress { get; set; }
    }
}
