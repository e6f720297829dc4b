/*
 * Opens Zebra SDK connections by address and hands out one process-wide lock object.
 * ZebraPrinterConnector takes USB connections from here and closes them itself.
 */
using System.Collections.Concurrent;
using Zebra.Sdk.Comm;

namespace ZebraPrintServer.PrinterConnector
{
    public class ZebraPrinterConnectorUtils : IZebraPrinterConnectorUtils
    {
        private ConcurrentDictionary<string, DriverPrinterConnection> _driverConnections = new ConcurrentDictionary<string, DriverPrinterConnection>();
        /// <summary>
        /// Static, so every instance of this class hands out the same lock.
        /// </summary>
        static object _lockObject = new object();


        public ZebraPrinterConnectorUtils()
        {
        }

        /// <summary>
        /// Returns the connection already opened. If Open fails, the exception propagates and the
        /// connection is never returned, so callers cannot close it.
        /// </summary>
        public UsbConnection GetUsbConnection(string printerAddress)
        {
            UsbConnection usbConnection = new UsbConnection(printerAddress);
            usbConnection.Open();

            return usbConnection;
        }

        public DriverPrinterConnection GetDriverConnection(string printerAddress)
        {
            DriverPrinterConnection connection = new DriverPrinterConnection(printerAddress);
            connection.Open();

            return connection;
        }

        public object GetLockObject()
        {
            return _lockObject;
        }
    }
}
