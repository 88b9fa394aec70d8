/*
 * Keeps a table of subscriber ports per message type and delivers each published message to them
 * asynchronously. Subscribing creates a private Port<PublisherTask> for each subscriber, with a
 * sequential receiver on the shared publisherQueue. Publishing posts one task per subscriber whose
 * filter accepts the message. The queued task checks that the subscription still exists, sends the
 * message, and drops the subscriber if sending raises a communication error. The generic
 * subclasses fix the one to three accepted message types at construction and add typed Publish,
 * Subscribe and Unsubscribe wrappers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Ccr.Core;
using DalviNor.Contracts.Exceptions;
using DalviNor.Contracts.Logging;
using DalviNor.Contracts.CcrExtensions;

namespace DalviNor.Core
{
    public class AlvaliaPublisher
    {
        private readonly IAlvaliaLogger log = AlvaliaLoggerFactory.CreateInstance(typeof(AlvaliaPublisher)); 

        /// <summary>
        /// Pairs a subscribe request with its own task port, so deliveries to one subscriber are
        /// handled one at a time in the order they were posted.
        /// </summary>
        internal class Subscription {
            public Subscribe Subscriber { get; set; }
            public Port<PublisherTask> PublishProcessorPort { get; set; }
        }

        /// <summary>
        /// Outer keys are the message types given to the constructor and are never added to or
        /// removed later. The inner key is the remote port ID for remote ports and a fresh Guid for
        /// local ports. This dictionary is also the lock object for every access.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<Guid, Subscription>> subscriptions
            = new Dictionary<Type, Dictionary<Guid, Subscription>>();

        /// <summary>
        /// Shared by the sequential receivers of all subscriptions.
        /// </summary>
        private readonly DispatcherQueue publisherQueue = new DispatcherQueue();

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same type is passed twice.
        /// </summary>
        internal AlvaliaPublisher(params Type[] types) {
            foreach (Type t in types)
                subscriptions.Add(t, new Dictionary<Guid, Subscription>());
        }

        internal void ProcessSubscribe(Subscribe subscribe) {
            // A null port is rejected before taking the lock, so nothing is registered.
            if (subscribe.Port == null)
                throw new AlvaliaSubscriptionException("Subscription Port must not be null!");

            lock(subscriptions) {
                // Only types registered at construction can be subscribed to; unknown types throw
                // instead of being added.
                if(!subscriptions.ContainsKey(subscribe.PortType))
                    throw new AlvaliaSubscriptionException("Error subscribing to message: " +
                                                       "The type of message (" + subscribe.PortType +
                                                       ") is unknown.");

                var portInfo = PortExtensions.GetPortInfo(subscribe.Port);

                Port<PublisherTask> publishProcessorPort = new Port<PublisherTask>();
                    
                publishProcessorPort.InstallSequentialReceiver(publisherQueue, ProcessPublisherTask);

                log.Debug("AlvaliaPublisher: Subscribing port (" +
                          (portInfo.IsRemotePort ? portInfo.RemoteAddress + " - " + portInfo.RemotePortID : "local") +
                          ") to type " + subscribe.PortType);
                Subscription toAdd = new Subscription() {
                                                            Subscriber = subscribe, 
                                                            PublishProcessorPort = publishProcessorPort
                                                        };
                // The indexer assignment replaces an existing entry. Subscribing the same remote
                // port twice keeps one entry, while the same local port subscribed twice gets two
                // Guids and receives each message twice.
                if (portInfo.IsRemotePort)
                    subscriptions[subscribe.PortType][portInfo.RemotePortID] = toAdd;
                else
                    subscriptions[subscribe.PortType][Guid.NewGuid()] = toAdd;
            }
        }

        internal void ProcessUnsubscribe(Unsubscribe unsubscribe) {
            // Unlike subscribing, a null port or an unknown type is ignored silently.
            if(unsubscribe.Port == null) return;

            lock (subscriptions) {
                if (!subscriptions.ContainsKey(unsubscribe.PortType)) return;

                var portInfo = PortExtensions.GetPortInfo(unsubscribe.Port);

                log.Debug("AlvaliaPublisher: Unubscribing port (" +
                          (portInfo.IsRemotePort ? portInfo.RemoteAddress : "local") +
                          ") from type " + unsubscribe.PortType);

                if (portInfo.IsRemotePort) {
                    subscriptions[unsubscribe.PortType].Remove(portInfo.RemotePortID);
                }
                else {
                    // Local ports are found by reference identity with a linear scan. Only the
                    // first match is removed, so a local port subscribed twice needs two
                    // unsubscribes. The break is required because removing from a dictionary while
                    // enumerating it invalidates the enumerator.
                    foreach(var v in subscriptions[unsubscribe.PortType]) {
                        if((object)v.Value.Subscriber.Port == (object)unsubscribe.Port) {
                            subscriptions[unsubscribe.PortType].Remove(v.Key);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the runtime type exactly, so a subclass of a registered type is not found and
        /// throws. For example, with Base registered, a Derived instance fails here but succeeds
        /// through PublishWithType&lt;Base&gt;.
        /// </summary>
        public void PublishUnknownType(object msg) {
            Publish(msg, msg.GetType());
        }

        protected void PublishWithType<T>(T msg) {
            Publish(msg, typeof (T));
        }

        /// <summary>
        /// Only queues tasks under the lock; the actual send happens later in ProcessPublisherTask.
        /// The filter is evaluated now, against the message as it is at publish time.
        /// </summary>
        private void Publish(object msg, Type type) {
            lock (subscriptions) {
                if (subscriptions.ContainsKey(type)) {
                    foreach (KeyValuePair<Guid, Subscription> s in subscriptions[type]) {
                        if (s.Value.Subscriber.MatchesFilter(msg)) {
                            s.Value.PublishProcessorPort.Post(
                                new PublisherTask() {
                                                        Subscription = s.Value,
                                                        Message = msg,
                                                        MessageType = type,
                                                        PortID = s.Key
                                                    });
                        }
                    }
                }
                else {
                    log.Warn("AlvaliaPublisher: Error publishing message: The type of message to be published (" +
                             type + ") is unknown.");
                    // Publishing an unregistered type is logged and then thrown to the caller.
                    throw new AlvaliaPublishException("Error publishing message: The type of message to be published (" +
                                               type + ") is unknown.");
                }
            }
        }

        /// <summary>
        /// PortID is the inner dictionary key, used later to check that the subscription still
        /// exists and to remove it.
        /// </summary>
        internal class PublisherTask {
            public Subscription Subscription { get; set; }
            public Guid PortID { get; set; }
            public object Message { get; set; }
            public Type MessageType { get; set; }
        }

        //enqueued async callback for publishing messages
        private void ProcessPublisherTask(PublisherTask task) {
            // ignore message if previously removed (process might still be posted into queue)
            lock (subscriptions) {
                // A task may still be queued after its subscription was removed. Indexing by
                // MessageType cannot fail, because outer keys are never removed.
                if (!subscriptions[task.MessageType].ContainsKey(task.PortID))
                    return;
            }

            try {
                log.Debug("AlvaliaPublisher: Publishing message to port: " + task.PortID);
                // Sent outside the lock, so a slow or remote port does not block publishing or
                // subscribing.
                task.Subscription.Subscriber.Port.SendUnknownType(task.Message);
            } catch(AlvaliaCommunicationException alvaliaEx) {
                // remove subscription due to communication problems (/port not available anymore)
                lock (subscriptions) {
                    subscriptions[task.MessageType].Remove(task.PortID);
                }
                // Drops tasks still queued for this subscriber. Any task that already left the
                // port is skipped by the existence check above.
                task.Subscription.PublishProcessorPort.Clear();
                log.Info("AlvaliaPublisher: Port removed that is no more available: " + task.PortID + ": " + alvaliaEx.Message);
            } catch (Exception ex) {
                // Other failures are only logged, and the subscription stays in place.
                log.Error("AlvaliaPublisher: Error publishing message to port: " + task.PortID, ex);
            }
        }
    }

    /// <summary>
    /// Registers the single type T with the base class.
    /// </summary>
    [AlvaliaWorkerExtension]
    public class AlvaliaPublisher<T> : AlvaliaPublisher {
        public AlvaliaPublisher() : base(typeof (T)) { }

        public void Publish(T msg) {
            // Uses the static type T, so subclass instances of T are delivered under T.
            PublishWithType(msg);
        }

        public void Subscribe(Port<T> port) {
            // Overload resolution picks the private ProcessSubscribe(Subscribe<T>) declared in
            // this class, which forwards to the base method.
            ProcessSubscribe(new Subscribe<T>(port));
        }

        public void Unsubscribe(Port<T> port) {
            ProcessUnsubscribe(new Unsubscribe<T>(port));
        }

        [AlvaliaConcurrent]
        private void ProcessSubscribe(Subscribe<T> msg) {
            base.ProcessSubscribe(msg);
        }

        [AlvaliaConcurrent]
        private void ProcessUnsubscribe(Unsubscribe<T> msg) {
            base.ProcessUnsubscribe(msg);
        }
    }

    /// <summary>
    /// Constructing this class with T0 and T1 as the same type throws, because the base constructor
    /// adds both as dictionary keys.
    /// </summary>
    [AlvaliaWorkerExtension]
    public class AlvaliaPublisher<T0, T1> : AlvaliaPublisher
    {
        public AlvaliaPublisher() : base(typeof (T0), typeof (T1)) { }

        /// <summary>
        /// Each Publish overload passes its own static type, so the message is delivered to
        /// subscribers of that type only.
        /// </summary>
        public void Publish(T0 msg) {
            PublishWithType(msg);
        }

        public void Publish(T1 msg) {
            PublishWithType(msg);
        }

        public void Subscribe(Port<T0> port) {
            ProcessSubscribe(new Subscribe<T0>(port));
        }

        public void Unsubscribe(Port<T0> port) {
            ProcessUnsubscribe(new Unsubscribe<T0>(port));
        }

        public void Subscribe(Port<T1> port) {
            ProcessSubscribe(new Subscribe<T1>(port));
        }

        public void Unsubscribe(Port<T1> port) {
            ProcessUnsubscribe(new Unsubscribe<T1>(port));
        }

        [AlvaliaConcurrent]
        private void ProcessSubscribe(Subscribe<T0> msg) {
            base.ProcessSubscribe(msg);
        }

        [AlvaliaConcurrent]
        private void ProcessUnsubscribe(Unsubscribe<T0> msg) {
            base.ProcessUnsubscribe(msg);
        }

        [AlvaliaConcurrent]
        private void ProcessSubscribe(Subscribe<T1> msg) {
            base.ProcessSubscribe(msg);
        }

        [AlvaliaConcurrent]
        private void ProcessUnsubscribe(Unsubscribe<T1> msg) {
            base.ProcessUnsubscribe(msg);
        }
    }

    /// <summary>
    /// Same pattern for three types; any repeated type argument makes the constructor throw.
    /// </summary>
    [AlvaliaWorkerExtension]
    public class AlvaliaPublisher<T0, T1, T2> : AlvaliaPublisher
    {
        public AlvaliaPublisher() : base(typeof(T0), typeof(T1), typeof(T2)) { }
        
        /// <summary>
        /// Each message is published under the static type chosen by overload resolution.
        /// </summary>
        public void Publish(T0 msg) {
            PublishWithType(msg);
        }

        public void Publish(T1 msg) {
            PublishWithType(msg);
        }

        public void Publish(T2 msg) {
            PublishWithType(msg);
        }

        public void Subscribe(Port<T0> port) {
            ProcessSubscribe(new Subscribe<T0>(port));
        }

        public void Unsubscribe(Port<T0> port) {
            ProcessUnsubscribe(new Unsubscribe<T0>(port));
        }

        public void Subscribe(Port<T1> port) {
            ProcessSubscribe(new Subscribe<T1>(port));
        }

        public void Unsubscribe(Port<T1> port) {
            ProcessUnsubscribe(new Unsubscribe<T1>(port));
        }

        public void Subscribe(Port<T2> port) {
            ProcessSubscribe(new Subscribe<T2>(port));
        }

        public void Unsubscribe(Port<T2> port) {
            ProcessUnsubscribe(new Unsubscribe<T2>(port));
        }

        [AlvaliaConcurrent]
        private void ProcessSubscribe(Subscribe<T0> msg) {
            base.ProcessSubscribe(msg);
        }

        [AlvaliaConcurrent]
        private void ProcessUnsubscribe(Unsubscribe<T0> msg) {
            base.ProcessUnsubscribe(msg);
        }

        [AlvaliaConcurrent]
        private void ProcessSubscribe(Subscribe<T1> msg) {
            base.ProcessSubscribe(msg);
        }

        [AlvaliaConcurrent]
        private void ProcessUnsubscribe(Unsubscribe<T1> msg) {
            base.ProcessUnsubscribe(msg);
        }

        [AlvaliaConcurrent]
        private void ProcessSubscribe(Subscribe<T2> msg) {
            base.ProcessSubscribe(msg);
        }

        [AlvaliaConcurrent]
        private void ProcessUnsubscribe(Unsubscribe<T2> msg) {
            base.ProcessUnsubscribe(msg);
        }
    }
}
