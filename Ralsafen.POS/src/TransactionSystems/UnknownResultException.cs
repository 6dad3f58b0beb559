/*
 * Exception that carries only an integer session number, set by its internal constructor.
 */
using System;

namespace Ralsafen.POS.TransactionSystems
{
    internal class UnknownResultException : Exception
    {
        public int SessionNumber { get; }

        internal UnknownResultException(int sessionNumber)
            => SessionNumber = sessionNumber;
    }
}
