using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public static class ExceptionHandler
    {
        private static EventHandler<ErrorEventArgs> h;

        private static event EventHandler<ErrorEventArgs> exceptionEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { h += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { h -= value; }
        }

        public static void NewException(object sender, Exception ex)
        {
            if (h != null)
            {
                h(sender, new ErrorEventArgs(ex));
            }
        }


        public static event EventHandler<ErrorEventArgs> ExceptionEvent
        {
            add { h += value; }
            remove { h -= value; }
        }
    }
}
