// Stand-in for System.Management.Instrumentation.InstanceNotFoundException, part of the .NET
// Framework and absent from .NET; Dialog throws it for a message that no handler matches.
using System;

namespace System.Management.Instrumentation
{
    public class InstanceNotFoundException : Exception
    {
        public InstanceNotFoundException(string message)
            : base(message)
        {
        }
    }
}
