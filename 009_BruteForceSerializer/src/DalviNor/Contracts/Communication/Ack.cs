/*
 * Holds one date, set by the constructor; outside code can only read it.
 */
using System;

namespace DalviNor.Contracts.Communication
{
    public class Ack
    {
        public DateTime Date { get; private set; }

        public Ack(DateTime date)
        {
            Date = date;
        }
    }
}
