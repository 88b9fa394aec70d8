/*
 * Starts and connects pairs of dialogs across two hosts. It maps start-message types to dialog
 * factories. StartDialog creates and starts a local dialog and posts the start message to it. It
 * also posts the message to a remote host under a causality whose coordination port is the local
 * dialog. The receiving host's persistent receiver looks up a factory by the message's runtime
 * type, starts a dialog, and hands it the message with the causality port as reply port, so each
 * side can Reply to the other. The mapping table is guarded by a reader-writer lock with 1000 ms
 * timeouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using Microsoft.Ccr.Core;
using DalviNor.Core;
using System.Dynamic;
using DalviNor.Dialogs;
using System.Threading;
using DalviNor.Dialogs.Extensions;


namespace DalviNor.Dialogs
{
    public class DialogHost : Port<object>
    {
        #region attributes and constructors

        /// <summary>
        /// Keyed by the exact runtime type of the start message; the factory receives that type.
        /// </summary>
        readonly Dictionary<Type, Func<Type, Dialog>> dialogMappings;

        readonly ReaderWriterLock rwlDialogMappings;

        /// <summary>
        /// Shared by every dialog this host starts.
        /// </summary>
        readonly DispatcherQueue taskQueue;

        public DialogHost() : this(new DispatcherQueue()) { }

        public DialogHost(DispatcherQueue dpq)
        {
            dialogMappings = new Dictionary<Type, Func<Type, Dialog>>();
            rwlDialogMappings = new ReaderWriterLock();

            if (dpq == null) dpq = new DispatcherQueue();
            taskQueue = dpq;
            // The true flag keeps the receiver persistent, so every object posted to the host is
            // handled.
            Arbiter.Activate(
                taskQueue,
                Arbiter.Receive(true, this, ProcessStartMessage)
            );
        }

        #endregion


        #region To start local dialogs and notify dialog partners - either by (explicit) dialog type, by new dialog instance or by internal type mapping.

        public TLocalDialogType StartDialog<TLocalDialogType>(object message, IPort remoteDialogHost) where TLocalDialogType : Dialog
        {
            return (TLocalDialogType)StartDialog(message, typeof(TLocalDialogType), remoteDialogHost);
        }

        public Dialog StartDialog(object message, Type localDialogType, IPort remoteDialogHost)
        {
            // Ignores its argument, and needs a public parameterless constructor on
            // localDialogType.
            Func<Type, Dialog> createLocalDialog = (t) => (Dialog)Activator.CreateInstance(localDialogType);
            var localDialogInstance = Create_dialog(message.GetType(), createLocalDialog);

            return Send_start_message_to_both_dialog_partners(localDialogInstance, message, remoteDialogHost);
        }

        public Dialog StartDialog(object message, Dialog dialogInstance, IPort remoteDialogHost)
        {
            // If the instance is already started, Start does nothing and it keeps its own queue.
            dialogInstance.Start(taskQueue);

            return Send_start_message_to_both_dialog_partners(dialogInstance, message, remoteDialogHost);
        }

        public Dialog StartDialog(object message, IPort remoteDialogHost)
        {
            // Needs a registration for the message's type.
            var localDialogInstance = Create_dialog_for_start_message(message);

            return Send_start_message_to_both_dialog_partners(localDialogInstance, message, remoteDialogHost);
        }

        Dialog Create_dialog(Type messageType, Func<Type, Dialog> createDialog)
        {
            var d = createDialog.Invoke(messageType);
            d.Start(taskQueue);
            return d;
        }

        private Dialog Send_start_message_to_both_dialog_partners(Dialog localDialogInstance, object message, IPort remoteDialogHost)
        {
            Send_start_message_to_local_partner(localDialogInstance, message);
            Send_start_message_to_remote_partner(localDialogInstance, remoteDialogHost, message);
            return localDialogInstance;
        }

        private void Send_start_message_to_local_partner(Port<DialogMessage> localDialogPort, object message)
        {
            // Has no reply port, so the local dialog learns its partner's port from the first
            // message the remote dialog sends back.
            localDialogPort.Post(
                new DialogMessage(message, null)
            );
        }

        private void Send_start_message_to_remote_partner(IPort localDialogPort, IPort remoteDialogHost, object message)
        {
            // The causality carries the local dialog's port along with the post so the receiving
            // host can read it back.
            var causality = new Causality("DialogHost.StartDialog", null, localDialogPort);
            Dispatcher.AddCausality(causality);
            remoteDialogHost.PostUnknownType(message); // Expecting dynamic dispatch to dialog host partner node here.
            // Removed right after the post, so later posts from this thread do not carry it.
            Dispatcher.RemoveCausality(causality);
        }

        #endregion


        #region Registration of dialog instances to start messages

        public void Register<TStartMessage, TDialog>() where TDialog : Dialog, new()
        {
            Register<TStartMessage>((t) => new TDialog());
        }

        public void Register<TStartMessage>(Func<Type, Dialog> createDialog)
        {
            // Dictionary.Add throws on a type that is already registered, and a lock wait past
            // 1000 ms throws.
            rwlDialogMappings.ExecuteExclusively(
                () => dialogMappings.Add(typeof(TStartMessage), createDialog),
                1000
            );
        }

        #endregion


        #region Message handling for incoming dialog start messages

        [AlvaliaConcurrent]
        void ProcessStartMessage(object message)
        {
            Dialog localDialogInstance = Create_dialog_for_start_message(message);
            // First throws when no causality is active, as for an object posted to the host
            // without StartDialog.
            var causality = Retrieve_dialog_partner_port_from_causality();
            var dialogMessage = new DialogMessage(message, causality.CoordinationPort);
            localDialogInstance.Post(dialogMessage);
        }

        private Dialog Create_dialog_for_start_message(object message)
        {
            Func<Type, Dialog> dialogFactory = null;

            // A reader lock lets lookups run alongside each other, and an unregistered type throws
            // KeyNotFoundException.
            rwlDialogMappings.ExecuteConcurrently(
                () => dialogFactory = dialogMappings[message.GetType()],
                1000
            );

            var localDialogInstance = Create_dialog(message.GetType(), dialogFactory);
            return localDialogInstance;
        }

        private ICausality Retrieve_dialog_partner_port_from_causality()
        {
            var causality = Dispatcher.ActiveCausalities.First();
            Dispatcher.RemoveCausality(causality);
            return causality;
        }

        #endregion
    }
}
