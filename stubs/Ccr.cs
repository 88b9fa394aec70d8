// Stand-in for Microsoft.Ccr.Core (the Concurrency and Coordination Runtime), which no package
// registry serves. It is a small working replacement written from the in-build callers (011's
// WorkerSessionInfo, 012's dialogs), with only the members they call: a post to a port with an
// armed receiver runs that receiver's handler on its queue, on pool threads; otherwise the item
// waits in the port until a receiver is armed. A post carries the causalities active on the
// posting thread, and the handler runs with them active; a handler's exception goes to the
// exception port of such a causality, else to standard error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Microsoft.Ccr.Core
{
    public delegate void Handler<T>(T parameter);

    public interface IPort
    {
        void PostUnknownType(object item);
    }

    public interface IPortSet : IPort
    {
        ICollection<IPort> Ports { get; }
    }

    public interface ITask
    {
    }

    public interface ICausality
    {
        IPort ExceptionPort { get; }

        IPort CoordinationPort { get; }
    }

    public class Causality : ICausality
    {
        /// <param name="name">A label for the causality; nothing reads it.</param>
        public Causality(string name, IPort exceptionPort, IPort coordinationPort)
        {
            ExceptionPort = exceptionPort;
            CoordinationPort = coordinationPort;
        }

        public IPort ExceptionPort { get; private set; }

        public IPort CoordinationPort { get; private set; }
    }

    /// <summary>
    /// Holds the causalities active on the current thread.
    /// </summary>
    public static class Dispatcher
    {
        [ThreadStatic]
        static List<ICausality> active;

        static List<ICausality> Active
        {
            get { return active ?? (active = new List<ICausality>()); }
        }

        public static ICollection<ICausality> ActiveCausalities
        {
            get { return Active.ToArray(); }
        }

        public static void AddCausality(ICausality causality)
        {
            Active.Add(causality);
        }

        public static bool RemoveCausality(ICausality causality)
        {
            return Active.Remove(causality);
        }

        internal static void Run(Action handler, ICausality[] causalities)
        {
            active = new List<ICausality>(causalities);
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                // A handler's exception never ends the process.
                var exceptionPort = causalities.Select(c => c.ExceptionPort).FirstOrDefault(p => p != null);
                if (exceptionPort != null)
                    exceptionPort.PostUnknownType(ex);
                else
                    Console.Error.WriteLine(ex);
            }
            finally
            {
                active = null;
            }
        }
    }

    /// <summary>
    /// Runs the handlers of the receivers activated on it on pool threads.
    /// </summary>
    public class DispatcherQueue
    {
        internal void Enqueue(Action handler, ICausality[] causalities)
        {
            ThreadPool.QueueUserWorkItem(state => Dispatcher.Run(handler, causalities));
        }
    }

    /// <summary>
    /// Takes one item from its port, or every item when it is persistent, once it is activated.
    /// </summary>
    public class Receiver : ITask
    {
        internal Receiver(bool persist, IReceiverPort port, Action<object> handler)
        {
            Persist = persist;
            Port = port;
            Handler = handler;
        }

        internal bool Persist { get; private set; }

        internal IReceiverPort Port { get; private set; }

        internal Action<object> Handler { get; private set; }
    }

    /// <summary>
    /// Runs exactly one of its receivers, the first to get an item, and disarms the others.
    /// </summary>
    public class Choice : ITask
    {
        internal Choice(Receiver[] receivers)
        {
            Receivers = receivers;
        }

        internal Receiver[] Receivers { get; private set; }
    }

    public static class Arbiter
    {
        public static void Activate(DispatcherQueue queue, params ITask[] tasks)
        {
            foreach (var task in tasks)
            {
                var choice = task as Choice;
                new Activation(queue, choice != null ? choice.Receivers : new[] { (Receiver)task }).Arm();
            }
        }

        public static Receiver Receive<T>(bool persist, Port<T> port, Handler<T> handler)
        {
            return new Receiver(persist, port, item => handler((T)item));
        }

        public static Choice Choice(params Receiver[] receivers)
        {
            return new Choice(receivers);
        }
    }

    /// <summary>
    /// One activation of one receiver or of a choice's receivers: the one-shot receivers in it
    /// share one claim, so only the first of them to get an item runs.
    /// </summary>
    internal class Activation
    {
        readonly DispatcherQueue queue;
        readonly Receiver[] receivers;
        int claimed;

        public Activation(DispatcherQueue queue, Receiver[] receivers)
        {
            this.queue = queue;
            this.receivers = receivers;
        }

        public bool IsClaimed
        {
            get { return Volatile.Read(ref claimed) == 1; }
        }

        public void Arm()
        {
            foreach (var receiver in receivers)
                receiver.Port.Arm(receiver, this);
        }

        public bool Claim(Receiver receiver)
        {
            return receiver.Persist || Interlocked.CompareExchange(ref claimed, 1, 0) == 0;
        }

        public void Run(Receiver receiver, object item, ICausality[] causalities)
        {
            if (!receiver.Persist)
                foreach (var other in receivers.Where(r => r != receiver))
                    other.Port.Disarm(other, this);
            queue.Enqueue(() => receiver.Handler(item), causalities);
        }
    }

    internal interface IReceiverPort
    {
        void Arm(Receiver receiver, Activation activation);

        void Disarm(Receiver receiver, Activation activation);
    }

    public class Port<T> : IPort, IReceiverPort
    {
        readonly object sync = new object();
        readonly Queue<Tuple<object, ICausality[]>> items = new Queue<Tuple<object, ICausality[]>>();
        readonly List<Tuple<Receiver, Activation>> armed = new List<Tuple<Receiver, Activation>>();

        public void Post(T item)
        {
            var causalities = Dispatcher.ActiveCausalities.ToArray();
            Tuple<Receiver, Activation> taker = null;
            lock (sync)
            {
                foreach (var entry in armed.ToList())
                {
                    if (entry.Item1.Persist)
                    {
                        taker = entry;
                        break;
                    }
                    // A one-shot receiver leaves the port, whether it takes the item or lost its
                    // choice to another receiver.
                    armed.Remove(entry);
                    if (entry.Item2.Claim(entry.Item1))
                    {
                        taker = entry;
                        break;
                    }
                }
                if (taker == null)
                {
                    items.Enqueue(Tuple.Create((object)item, causalities));
                    return;
                }
            }
            taker.Item2.Run(taker.Item1, item, causalities);
        }

        public void PostUnknownType(object item)
        {
            Post((T)item);
        }

        /// <summary>
        /// Gets an unarmed one-shot receiver; Arbiter.Activate arms it.
        /// </summary>
        public Receiver Receive(Handler<T> handler)
        {
            return Arbiter.Receive(false, this, handler);
        }

        void IReceiverPort.Arm(Receiver receiver, Activation activation)
        {
            var taken = new List<Tuple<object, ICausality[]>>();
            lock (sync)
            {
                if (items.Count == 0)
                {
                    // A receiver of a choice that another receiver already won stays unarmed.
                    if (receiver.Persist || !activation.IsClaimed)
                        armed.Add(Tuple.Create(receiver, activation));
                }
                else if (activation.Claim(receiver))
                {
                    do
                        taken.Add(items.Dequeue());
                    while (receiver.Persist && items.Count > 0);
                    if (receiver.Persist)
                        armed.Add(Tuple.Create(receiver, activation));
                }
            }
            foreach (var item in taken)
                activation.Run(receiver, item.Item1, item.Item2);
        }

        void IReceiverPort.Disarm(Receiver receiver, Activation activation)
        {
            lock (sync)
                armed.RemoveAll(entry => entry.Item1 == receiver && entry.Item2 == activation);
        }
    }
}
