/*
 * Defines a serializable exception that adds nothing to Exception but ErrorMessage, a read-only
 * view of the base Message.
 */
using System;
using System.Runtime.Serialization;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    [Serializable]
    public class UserException : Exception
    {
        public UserException()
        {
        }

        public UserException(string errorMessage)
            : base(errorMessage)
        {
        }

        public UserException(string errorMessage, Exception innerEx)
            : base(errorMessage, innerEx)
        {
        }

        /// <summary>
        /// Serialization constructor, which lets a serialized UserException be rebuilt from its
        /// SerializationInfo.
        /// </summary>
        protected UserException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string ErrorMessage
        {
            get { return base.Message.ToString(); }
        }
    }
}
