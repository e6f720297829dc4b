/*
 * Implements printer access on the Zebra SDK by branching each call on the connection type string.
 * "direct" gets an already opened USB connection from the utils object while holding its shared
 * lock. "driver" constructs and opens a DriverPrinterConnection for the address without any lock.
 * Each call opens its own connection and closes it before returning. WriteData and SendZpl throw
 * for an unknown type, while the status and test calls return a failure result instead. Both
 * status paths funnel into one private helper, which builds an SDK printer object and maps its
 * status flags to a single message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;
using ZebraPrintServer.Models;

// Documentation for the Link-OS SDK: https://techdocs.zebra.com/link-os/2-14/programming/net/
// Converting a PDF to ZPL: http://labelary.com/viewer.html
// Converting ZPL to image: http://labelary.com/viewer.html

namespace ZebraPrintServer.PrinterConnector
{
    public class ZebraPrinterConnector : IPrinterConnector
    {
        /// <summary>
        /// Source of USB connections and of the lock object; the container registers it as a
        /// singleton.
        /// </summary>
        private IZebraPrinterConnectorUtils _utils;

        public ZebraPrinterConnector(IZebraPrinterConnectorUtils utils)
        {
            _utils = utils;
        }

        /// <summary>
        /// Never throws. An unknown connection type, or any exception while connecting or querying,
        /// becomes ReadyToPrint = false with a message, which the controller reports as an error
        /// status.
        /// </summary>
        public GetPrinterStatusResult GetPrinterStatus(string printerAddress, string connectionType)
        {
            GetPrinterStatusResult res = null;

            try
            {
                if(connectionType == PrinterConnectionType.Direct)
                {
                    // GetLockObject returns one static object, so this serializes USB opening,
                    // querying and closing across all request threads.
                    lock (_utils.GetLockObject())
                    {
                        UsbConnection connection = null;
                        try
                        {
                            // GetUsbConnection returns an already opened connection, so there is
                            // no Open call here. If it throws, connection stays null and the
                            // finally skips Close.
                            connection = _utils.GetUsbConnection(printerAddress);
                            res = GetPrinterStatus(connection);
                        }
                        finally
                        {
                            if (connection != null)
                            {
                                connection.Close();
                            }
                        }
                    }
                }
                else if(connectionType == PrinterConnectionType.Driver)
                {
                    // Driver connections take no lock and are constructed here rather than through
                    // the utils, so they need an explicit Open.
                    DriverPrinterConnection connection = new DriverPrinterConnection(printerAddress);
                    try
                    {
                        connection.Open();

                        res = GetPrinterStatus(connection);
                    }
                    finally
                    {
                        // The connection is closed whether the query succeeded or threw, and an
                        // exception still reaches the outer catch.
                        connection.Close();
                    }
                }
                else
                {
                    // Matching is exact and case-sensitive, so for example "Direct" or "usb" lands
                    // here.
                    res = new GetPrinterStatusResult
                    {
                        ReadyToPrint = false,
                        StatusMessage = "Unknown connection type"
                    };
                }
            }
            catch (Exception ex)
            {
                res = new GetPrinterStatusResult
                {
                    ReadyToPrint = false,
                    StatusMessage = ex.Message
                };
            }

            return res;
        }

        /// <summary>
        /// Sends raw bytes unchanged; UploadFile passes its header plus the file. Unlike the status
        /// and test methods, this lets exceptions propagate, including ArgumentException for an
        /// unknown type, and the controller turns them into error responses.
        /// </summary>
        public void WriteData(string printerAddress, string connectionType, byte[] data)
        {
            if(connectionType == PrinterConnectionType.Direct)
            {
                // Same lock as the status path, so a USB write and a USB status query never
                // overlap.
                lock (_utils.GetLockObject())
                {
                    UsbConnection connection = null;
                    try
                    {
                        connection = _utils.GetUsbConnection(printerAddress);
                        connection.Write(data);
                    }
                    finally
                    {
                        if (connection != null)
                        {
                            connection.Close();
                        }
                    }
                }
            }
            else if(connectionType == PrinterConnectionType.Driver)
            {
                DriverPrinterConnection connection = new DriverPrinterConnection(printerAddress);
                try
                {
                    connection.Open();

                    connection.Write(data);
                }
                finally
                {
                    connection.Close();
                }
            }
            else
            {
                // Thrown before any connection is made; for example, "usb" gives the message
                // Unsupported connection type 'usb'.
                throw new ArgumentException($"Unsupported connection type '{connectionType}'");
            }
        }

        /// <summary>
        /// Same flow as WriteData, but first encodes the ZPL text as UTF-8. A null zpl makes
        /// GetBytes throw after the connection is opened, and the finally still closes it.
        /// </summary>
        public void SendZpl(string printerAddress, string connectionType, string zpl)
        {
            if(connectionType == PrinterConnectionType.Direct)
            {
                lock (_utils.GetLockObject())
                {
                    UsbConnection connection = null;
                    try
                    {
                        connection = _utils.GetUsbConnection(printerAddress);
                        byte[] bytes = Encoding.UTF8.GetBytes(zpl);
                        connection.Write(bytes);
                    }
                    finally
                    {
                        if (connection != null)
                        {
                            connection.Close();
                        }
                    }
                }
            }
            else if(connectionType == PrinterConnectionType.Driver)
            {
                var connection = new DriverPrinterConnection(printerAddress);
                try
                {
                    connection.Open();
                    byte[] bytes = Encoding.UTF8.GetBytes(zpl);
                    connection.Write(bytes);
                }
                finally
                {
                    connection.Close();
                }
            }
            else
            {
                throw new ArgumentException($"Unsupported connection type '{connectionType}'");
            }
        }

        /// <summary>
        /// Reports success if a connection can be opened and closed, without sending any data. SDK
        /// exceptions are caught and returned as Success = false with the exception message.
        /// </summary>
        public TestConnectionResult TestConnection(string printerAddress, string connectionType)
        {
            try
            {
                if(connectionType == PrinterConnectionType.Driver)
                {
                    DriverPrinterConnection connection = new DriverPrinterConnection(printerAddress);
                    connection.Open();
                    // Opening is the actual test; the connection is closed straight away.
                    connection.Close();

                    TestConnectionResult ret = new TestConnectionResult
                    {
                        Success = true
                    };

                    return ret;
                }
                else if (connectionType == PrinterConnectionType.Direct)
                {
                    lock (_utils.GetLockObject())
                    {
                        // GetUsbConnection already opened it, so closing is all that remains. If
                        // opening throws, the lock is released and the catch below reports the
                        // message.
                        UsbConnection connection = _utils.GetUsbConnection(printerAddress);
                        connection.Close();
                    }

                    TestConnectionResult ret = new TestConnectionResult
                    {
                        Success = true
                    };

                    return ret;
                }
                else
                {
                    // Unlike WriteData and SendZpl, an unknown type is reported here, not thrown.
                    return new TestConnectionResult
                        {
                        Success = false,
                        ErrorMessage = $"Unsupported connection type '{connectionType}'"
                    };
                }
            }
            catch (Exception ex)
            {
                TestConnectionResult ret = new TestConnectionResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };

                return ret;
            }
        }

        /// <summary>
        /// Lists Zebra printers found on USB, each tagged as direct so its Address can be fed back
        /// into the other methods. The name is the discovery map's MODEL entry.
        /// </summary>
        public List<UsbPrinter> GetUsbPrinters()
        {
            List<UsbPrinter> printers = new List<UsbPrinter>();

            // The try wraps the whole loop: a failure partway through returns the printers already
            // added, and a failure in discovery itself returns an empty list.
            try
            {
                var usbPrinters = UsbDiscoverer.GetZebraUsbPrinters();
                foreach(DiscoveredUsbPrinter usbPrinter in usbPrinters)
                {
                    // TryGetValue leaves modelValue null when MODEL is missing, which triggers the
                    // fallback to the address below.
                    usbPrinter.DiscoveryDataMap.TryGetValue("MODEL", out string modelValue);
                    printers.Add(new UsbPrinter
                    {
                        Address = usbPrinter.Address,
                        ConnectionType = PrinterConnectionType.Direct,
                        Name = modelValue ?? usbPrinter.Address
                    });
                }
            }
            catch
            {
                // There seems to be an issue where UsbDiscoverer.GetZebraUsbPrinters() sometimes throws exceptions
                // in Windows - it seems as those are related to the hidden printer drivers - for now, we can simply
                // ignore the printers that have errors
            }

            return printers;
        }

        /// <summary>
        /// Takes both connection kinds as ConnectionA and works on an already opened connection. It
        /// asks for a Link-OS printer object first and falls back to a generic ZPL printer when
        /// GetLinkOsPrinter returns null.
        /// </summary>
        private GetPrinterStatusResult GetPrinterStatus(ConnectionA connection)
        {
            GetPrinterStatusResult res = new GetPrinterStatusResult();

            ZebraPrinter prn = ZebraPrinterFactory.GetLinkOsPrinter(connection, PrinterLanguage.ZPL);
            if (prn == null)
            {
                prn = ZebraPrinterFactory.GetInstance(PrinterLanguage.ZPL, connection);
            }

            // A single status read; every flag below comes from this one snapshot.
            PrinterStatus status = prn.GetCurrentStatus();

            // ReadyToPrint comes straight from the SDK. The message is chosen separately, by the
            // first flag set in the order paused, head open, paper out, buffer full, ribbon out.
            // For example, a printer that is both paused and out of paper reports only "Printer is
            // paused".
            res.ReadyToPrint = status.isReadyToPrint;
            if (status.isPaused)
            {
                res.StatusMessage = "Printer is paused";
            }
            else if (status.isHeadOpen)
            {
                res.StatusMessage = "Printer head is open";
            }
            else if (status.isPaperOut)
            {
                res.StatusMessage = "Out of paper";
            }
            else if (status.isReceiveBufferFull)
            {
                res.StatusMessage = "Receive buffer full";
            }
            else if (status.isRibbonOut)
            {
                res.StatusMessage = "Ribbon is out";
            }
            else if (!status.isReadyToPrint)
            {
                res.StatusMessage = "Not ready to print";
            }

            return res;
        }
    }
}
