/*
 * Envelope between dialogs: a payload plus the port where replies should go, possibly null.
 */
using System;
using Microsoft.Ccr.Core;

namespace DalviNor.Dialogs
{
    [Serializable]
    public class DialogMessage
    {
        public object Payload;

        public IPort ReplyPort;

        public DialogMessage(object payload, IPort replyPort)
        {
            this.Payload = payload;
            this.ReplyPort = replyPort;
        }
    }
}
