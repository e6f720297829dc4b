/*
 * A ZebraPrintServerException subtype built from a message alone, which is passed to the base.
 */
using ZebraPrintServer.Models;

namespace ZebraPrintServer.PrinterConnector
{
    public class ZebraPrintServerGetUsbPrintersException : ZebraPrintServerException
    {
        public ZebraPrintServerGetUsbPrintersException(string message) : base(message)
        {
        }
    }
}
