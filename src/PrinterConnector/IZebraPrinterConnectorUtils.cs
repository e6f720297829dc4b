/*
 * Supplies opened SDK connections and the shared lock that ZebraPrinterConnector holds around USB
 * access.
 */
using Zebra.Sdk.Comm;

namespace ZebraPrintServer.PrinterConnector
{
    public interface IZebraPrinterConnectorUtils
    {
        DriverPrinterConnection GetDriverConnection(string printerAddress);
        UsbConnection GetUsbConnection(string printerAddress);
        object GetLockObject();
    }
}
