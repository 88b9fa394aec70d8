/*
 * Holds one date, set by the constructor and read-only outside the class.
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
