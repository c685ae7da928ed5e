/*
 * Serializable exception that carries a message and an optional inner exception. The protected
 * constructor lets the runtime rebuild it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    [Serializable]
    public class DominoException : Exception
    {
        public DominoException()
        {
        }

        public DominoException(string errorMessage)
            : base(errorMessage)
        {
        }

        public DominoException(string errorMessage, Exception innerEx)
            : base(errorMessage, innerEx)
        {
        }

        protected DominoException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Returns the same text as Message.
        /// </summary>
        public string ErrorMessage
        {
            get { return base.Message.ToString(); }
        }
    }
}
