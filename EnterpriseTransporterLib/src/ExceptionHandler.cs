/*
 * Lets any code report an exception through NewException, which wraps it in ErrorEventArgs and
 * raises the shared static ExceptionEvent; with no subscribers the exception is silently dropped.
 */
using System;
using System.IO;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public static class ExceptionHandler
    {
        private static event EventHandler<ErrorEventArgs> exceptionEvent;

        public static void NewException(object sender, Exception ex)
        {
            if (exceptionEvent != null)
            {
                exceptionEvent(sender, new ErrorEventArgs(ex));
            }
        }


        public static event EventHandler<ErrorEventArgs> ExceptionEvent
        {
            add { exceptionEvent += value; }
            remove { exceptionEvent -= value; }
        }
    }
}
