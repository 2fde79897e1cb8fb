/*
 * Defines an internal, serializable exception whose constructors pass a message, inner exception
 * or serialized state straight to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Velnoza.QuickLoop
{
    [Serializable]
    class QuickLoopException : Exception
    {
        public QuickLoopException()
        {
        }

        public QuickLoopException(string message)
            : base(message)
        {
        }

        public QuickLoopException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which holds only base Exception state.
        /// </summary>
        protected QuickLoopException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
