/*
 * Pairs a typed handler with a condition and an optional synchronization context. Dialog calls
 * Match and then Execute on the first handler that matches. Execute runs inline or through Send,
 * which blocks until the handler is done.
 */
using System;
using Microsoft.Ccr.Core;
using System.Threading;

namespace DalviNor.Dialogs
{
    public class DialogMessageHandler<TMessage> : IDialogMessageHandler
    {
        protected SynchronizationContext syncContext;

        protected Handler<TMessage> handler;

        protected Func<TMessage, bool> condition;

        /// <summary>
        /// Leaves all fields null for subclasses to fill.
        /// </summary>
        public DialogMessageHandler()
        {

        }

        public DialogMessageHandler(Handler<TMessage> handler, SynchronizationContext syncContext)
            : this(handler, syncContext, m => true)
        {

        }

        public DialogMessageHandler(Handler<TMessage> handler, SynchronizationContext syncContext, Func<TMessage, bool> condition)
        {
            this.handler = handler;
            this.syncContext = syncContext;
            this.condition = condition;
        }

        public void Execute(object message)
        {
            if (syncContext == null)
                handler((TMessage)message);
            else
                syncContext.Send(m => handler((TMessage)message), null);
        }

        public bool Match(DialogMessage message)
        {
            // Needs the exact runtime type, so subclasses do not match, and && makes the cast run
            // only after that check.
            return typeof(TMessage) == message.Payload.GetType() && condition((TMessage)message.Payload);
        }
    }
}
