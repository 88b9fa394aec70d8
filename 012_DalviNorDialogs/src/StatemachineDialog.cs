/*
 * A dialog whose handlers are guarded by the current value of the enum State. Transition(state,
 * handler) matches only while State equals that state, so the handler itself must change State.
 * Transition<T>() instead returns a fluent builder that sets the new state after the handler. The
 * static constructor rejects a non-enum TStates on first use of the type.
 */
using System;
using Microsoft.Ccr.Core;

namespace DalviNor.Dialogs
{
    public class StatemachineDialog<TStates> : Dialog
    {
        static StatemachineDialog()
        {
            if (!typeof(TStates).IsEnum)
                throw new ArgumentException(string.Format("Statemachines can only be defined for enumerable types! Generic parameter {0} is not an enumerable type, though.", typeof(TStates).FullName));
        }

        /// <summary>
        /// State starts as default(TStates), the enum's zero value.
        /// </summary>
        public StatemachineDialog()
        {

        }

        public StatemachineDialog(TStates startState)
        {
            this.State = startState;
        }

        TStates actorState;

        public TStates State
        {
            get { return actorState; }
            set { actorState = value; }
        }

        public void Transition<TTriggerMessage>(TStates currentState, Handler<TTriggerMessage> handler)
        {
            Transition(currentState, handler, false);
        }

        public void Transition<TTriggerMessage>(TStates currentState, Handler<TTriggerMessage> handler, bool handleInSyncContext)
        {
            // Compared when Match runs, not at registration, so it follows later changes to State.
            Func<TTriggerMessage, bool> condition = m => this.State.Equals(currentState);
            handlers.Add(
                new DialogMessageHandler<TTriggerMessage>(handler, handleInSyncContext ? syncContext : null, condition)
            );
        }

        public StatemachineDialogMessageHandler<TTriggerMessage, TStates> Transition<TTriggerMessage>()
        {
            // Is already in the handler list when returned, and the builder drops the context
            // unless InSyncContext is called.
            StatemachineDialogMessageHandler<TTriggerMessage, TStates> handler = new StatemachineDialogMessageHandler<TTriggerMessage, TStates>(this, syncContext);

            handlers.Add(handler);

            return handler;
        }
    }
}
