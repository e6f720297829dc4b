/*
 * Stands in for real hardware when the server starts with --use-dummy-printer. Writes and ZPL
 * sends discard their data, and status queries and connection tests always succeed. Listing
 * returns one fixed printer.
 */
using System.Collections.Generic;
using ZebraPrintServer.Models;

namespace ZebraPrintServer.PrinterConnector
{
    public class DummyPrinterConnector : IPrinterConnector
    {
        public GetPrinterStatusResult GetPrinterStatus(string printerAddress, string connectionType)
        {
            return new GetPrinterStatusResult
            {
                ReadyToPrint = true
            };
        }

        public List<UsbPrinter> GetUsbPrinters()
        {
            return new List<UsbPrinter>
            {
                new UsbPrinter
                {
                    // Clients can pass this address and connection type back into the other
                    // endpoints, but every method here ignores them.
                    Address = "dummy",
                    ConnectionType = PrinterConnectionType.Direct,
                    Name = "Dummy printer"
                }
            };
        }

        public void WriteData(string printerAddress, string connectionType, byte[] data)
        {
        }

        public void SendZpl(string printerAddress, string connectionType, string zpl)
        {
        }

        public TestConnectionResult TestConnection(string printerAddress, string connectionType)
        {
            return new TestConnectionResult
            {
                Success = true
            };
        }
    }
}
