/*
 * A fluent builder for one state transition. FromState, When, ToState and InSyncContext record
 * settings, and By finishes the builder. By composes the guard and wraps the handler so the new
 * state is set after it runs. The builder is already registered by Transition<T>(), so By should
 * be called before messages arrive.
 */
using System;
using Microsoft.Ccr.Core;
using System.Threading;

namespace DalviNor.Dialogs
{
    public class StatemachineDialogMessageHandler<TMessage, TStates> : DialogMessageHandler<TMessage>
    {
        StatemachineDialog<TStates> dialog;

        bool runInSyncContext;

        Func<TMessage, bool> customCondition;

        Func<bool> checkFromStateCondition;

        Action setNewState;

        /// <summary>
        /// Starts with every check true and no state change.
        /// </summary>
        internal StatemachineDialogMessageHandler(StatemachineDialog<TStates> dialog, SynchronizationContext syncContext)
        {
            this.dialog = dialog;
            this.syncContext = syncContext;
            this.customCondition = m => true;
            this.checkFromStateCondition = () => true;
            this.setNewState = () => { };
            this.condition = (m => true);
        }

        public StatemachineDialogMessageHandler<TMessage, TStates> FromState(TStates currentState)
        {
            // Read through the field each time Match runs.
            this.checkFromStateCondition = () => dialog.State.Equals(currentState);
            
            return this;
        }

        public StatemachineDialogMessageHandler<TMessage, TStates> ToState(TStates newState)
        {
            this.setNewState = () => dialog.State = newState;

            return this;
        }

        public StatemachineDialogMessageHandler<TMessage, TStates> When(Func<TMessage, bool> condition)
        {
            this.customCondition = condition;

            return this;
        }

        public StatemachineDialogMessageHandler<TMessage, TStates> InSyncContext()
        {
            // By reads this once, so it has to be set before By.
            runInSyncContext = true;

            return this;
        }

        public void By(Handler<TMessage> handler)
        {
            if (!runInSyncContext)
                this.syncContext = null;

            // Example: FromState(A).When(m => m.Ok).ToState(B) matches in state A when Ok is true,
            // then the handler runs and State becomes B.
            this.condition = m => checkFromStateCondition() && customCondition(m);

            // Runs inside Send when a context is kept, because Execute wraps it.
            this.handler = message => {
                handler(message);
                // Runs only if the handler returns without throwing, so a throwing handler leaves
                // State unchanged.
                setNewState();
            };
        }
    }
}
