/*
 * Base exception for the server's own errors. Its constructors forward to Exception, and
 * ZebraPrintServerGetUsbPrintersException derives from it.
 */
using System;

namespace ZebraPrintServer.Models
{
    public class ZebraPrintServerException : Exception
    {
        public ZebraPrintServerException()
        {
        }

        public ZebraPrintServerException(string message) : base(message)
        {
        }

        public ZebraPrintServerException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
