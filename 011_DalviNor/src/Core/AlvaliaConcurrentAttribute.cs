using System;

namespace DalviNor.Core
{
    /// <summary>
    /// Marks a message handler that may run concurrently with the other handlers of its port.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AlvaliaConcurrentAttribute : Attribute
    {
    }
}
