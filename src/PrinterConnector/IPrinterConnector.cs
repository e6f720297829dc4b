/*
 * Printer operations the controllers call, each keyed by a printer address and a connection type
 * string. Startup binds this interface to either the Zebra connector or the dummy one.
 */
using System.Collections.Generic;
using ZebraPrintServer.Models;

namespace ZebraPrintServer.PrinterConnector
{
    public interface IPrinterConnector
    {
        void WriteData(string printerAddress, string connectionType, byte[] data);
        void SendZpl(string printerAddress, string connectionType, string zpl);
        List<UsbPrinter> GetUsbPrinters();
        TestConnectionResult TestConnection(string printerAddress, string connectionType);
        GetPrinterStatusResult GetPrinterStatus(string printerAddress, string connectionType);
    }
}
