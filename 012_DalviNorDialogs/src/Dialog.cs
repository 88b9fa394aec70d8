/*
 * An actor that takes DialogMessages from its own port one at a time on a CCR dispatcher queue and
 * hands each payload to the first registered handler whose Match succeeds. Start sets up the task
 * queue and a reply-timeout timer, then calls Define so subclasses can register handlers, then
 * waits for the first message. Each wait is a one-shot Choice between the next message and the
 * timeout receiver, and each branch re-activates the wait when it finishes. This keeps at most one
 * message or timeout running at a time. replyPort holds the reply port of the message being
 * handled, so Reply answers that sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using Microsoft.Ccr.Core;
using System.Threading;

namespace DalviNor.Dialogs
{
    public class Dialog : Port<DialogMessage>
    {
        #region Dialog Attributes and Constructors

        /// <summary>
        /// Stays null until Start and also serves as the started flag.
        /// </summary>
        DispatcherQueue taskQueue;

        /// <summary>
        /// Captured on the constructing thread and may be null there; handlers that ask for it then
        /// run inline.
        /// </summary>
        protected internal SynchronizationContext syncContext;

        /// <summary>
        /// Checked in registration order, and the first handler that matches wins.
        /// </summary>
        protected internal IList<IDialogMessageHandler> handlers;

        /// <summary>
        /// Overwritten by every processed message.
        /// </summary>
        IPort replyPort;
        /// <summary>
        /// The timer callback posts the firing time here, and replyTimeoutReceiver is the branch of
        /// the next Choice that listens for it.
        /// </summary>
        Port<DateTime> replyTimeoutPort;
        Timer replyTimeoutTimer;
        Receiver replyTimeoutReceiver;

        public Dialog()
        {
            this.syncContext = SynchronizationContext.Current;
            this.handlers = new List<IDialogMessageHandler>();
        }

        #endregion


        #region Dialog actor management and waiting

        public void Start()
        {
            Start(
                new DispatcherQueue()
            );
        }

        public void Start(DispatcherQueue dpq)
        {
            // A second Start on a running dialog does nothing.
            if (DialogHasNotBeenStarted())
            {
                InitializeTaskQueue(dpq);
                InitializeReplyTimeout();
                // Installs a receiver that throws, so the Choice always has a timeout branch even
                // while no timeout is armed.
                ResetReplyTimeout();
                // Runs before the first wait, so handlers are registered before any message is
                // taken.
                Define();
                WaitForNextMessage();
            }
        }

        private bool DialogHasNotBeenStarted()
        {
            return taskQueue == null;
        }

        private void InitializeTaskQueue(DispatcherQueue dpq)
        {
            if (dpq == null) dpq = new DispatcherQueue();
            taskQueue = dpq;
        }

        private void InitializeReplyTimeout()
        {
            replyTimeoutPort = new Port<DateTime>();
            // Created disabled; SetReplyTimeout arms it.
            replyTimeoutTimer = new Timer(new TimerCallback((x) => replyTimeoutPort.Post(DateTime.Now)), null, Timeout.Infinite, Timeout.Infinite);
        }

        private void ResetReplyTimeout()
        {
            // Disarms the timer, and the new receiver replaces the old one for the next Choice.
            replyTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            replyTimeoutReceiver = replyTimeoutPort.Receive(
                (dt) => { throw new InvalidOperationException("Dialog received an unexpected timeout message!"); }
            );
        }

        private void SetReplyTimeout(int timeout, Action<DateTime> timeoutAction)
        {
            // Fires once after timeout milliseconds, with no period.
            replyTimeoutTimer.Change(timeout, Timeout.Infinite);
            replyTimeoutReceiver = replyTimeoutPort.Receive(
                timeoutTimestamp =>
                {
                    // Disarms before running the action, so the action may itself call Reply with
                    // a new timeout.
                    ResetReplyTimeout();

                    try
                    {
                        timeoutAction(timeoutTimestamp);
                    }
                    finally
                    {
                        // The Choice consumed this branch, so the wait must be re-armed for
                        // messages to flow again.
                        WaitForNextMessage();
                    }
                }
            );
        }

        protected virtual void Define()
        {
        }

        private void WaitForNextMessage()
        {
            // Reads replyTimeoutReceiver at activation time, so a timeout set by Reply during a
            // handler joins this wait only after that handler returns.
            Arbiter.Activate(
                taskQueue,
                Arbiter.Choice(
                    replyTimeoutReceiver,
                    this.Receive((Handler<DialogMessage>)ProcessMessagesSequentially)
                )
            );
        }

        private void ProcessMessagesSequentially(DialogMessage message)
        {
            try
            {
                // A message that arrives disarms the timer and timeout action of the last Reply.
                ResetReplyTimeout();
                // If the handler calls Reply(msg, 500, act), the receiver set there replaces the
                // reset one, and the finally picks it up.
                ProcessMessage(message);
            }
            finally
            {
                WaitForNextMessage();
            }
        }

        private void ProcessMessage(DialogMessage message)
        {
            replyPort = message.ReplyPort;
            var dialogMessageHandler = FindMessageHandler(message);
            ExecuteMessageHandler(message, dialogMessageHandler);
        }

        private IDialogMessageHandler FindMessageHandler(DialogMessage message)
        {
            return handlers.FirstOrDefault(dmh => dmh.Match(message));
        }

        private void ExecuteMessageHandler(DialogMessage message, IDialogMessageHandler dialogMessageHandler)
        {
            if (dialogMessageHandler != null)
                dialogMessageHandler.Execute(message.Payload);
            else
                throw new InstanceNotFoundException(string.Format("No matching dialog message handler found for message type {0}!", message.Payload.GetType()));
        }

        #endregion


        #region Common dialog communication logic, i.e. receiving, sending and reply.

        public void Handler<TMessage>(Handler<TMessage> handler)
        {
            Handler<TMessage>(handler, false);
        }

        public void Handler<TMessage>(Handler<TMessage> handler, bool handleInSyncContext)
        {
            // Passing false stores a null context, so the handler runs on the dispatcher thread.
            handlers.Add(
                new DialogMessageHandler<TMessage>(handler, handleInSyncContext ? syncContext : null)
            );
        }

        public void Reply(object message)
        {
            // Wraps the reply with this dialog as its reply port, so the partner can answer back.
            replyPort.PostUnknownType(
                new DialogMessage(message, this)
            );
        }

        public void Reply(object message, int timeout, Action<DateTime> timeoutAction)
        {
            // The timer starts before the reply is posted.
            SetReplyTimeout(timeout, timeoutAction);
            Reply(message);
        }

        #endregion


    }
}
