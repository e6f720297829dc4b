// Stand-in for the printer vendor's SDK (Zebra.Sdk.*), which NuGet does not serve here. A printer is a file on this
// machine, as a USB printer is a device node such as /dev/usb/lp0: its address, or its driver name, is the file's path.
// The file beside it, its path plus ".status", holds the words of what keeps it from printing:
// paused, head-open, paper-out, buffer-full, ribbon-out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Comm
{
    public abstract class ConnectionA
    {
        private FileStream _stream;

        protected ConnectionA(string path)
        {
            FilePath = path;
        }

        internal string FilePath { get; }

        public void Open()
        {
            _stream = new FileStream(FilePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
        }

        public void Write(byte[] data)
        {
            if (_stream.CanSeek)
            {
                _stream.Seek(0, SeekOrigin.End);
            }

            _stream.Write(data, 0, data.Length);
            _stream.Flush();
        }

        public void Close()
        {
            _stream?.Dispose();
        }
    }

    public class UsbConnection : ConnectionA
    {
        public UsbConnection(string address) : base(address)
        {
        }
    }

    public class DriverPrinterConnection : ConnectionA
    {
        public DriverPrinterConnection(string printerName) : base(printerName)
        {
        }
    }
}

namespace Zebra.Sdk.Printer
{
    public enum PrinterLanguage
    {
        ZPL
    }

    public class PrinterStatus
    {
        public bool isReadyToPrint;
        public bool isPaused;
        public bool isHeadOpen;
        public bool isPaperOut;
        public bool isReceiveBufferFull;
        public bool isRibbonOut;
    }

    public class ZebraPrinter
    {
        private readonly ConnectionA _connection;

        internal ZebraPrinter(ConnectionA connection)
        {
            _connection = connection;
        }

        public PrinterStatus GetCurrentStatus()
        {
            string statusPath = _connection.FilePath + ".status";
            string[] words = File.Exists(statusPath) ? File.ReadAllText(statusPath).Split((char[])null, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            var status = new PrinterStatus
            {
                isPaused = words.Contains("paused"),
                isHeadOpen = words.Contains("head-open"),
                isPaperOut = words.Contains("paper-out"),
                isReceiveBufferFull = words.Contains("buffer-full"),
                isRibbonOut = words.Contains("ribbon-out")
            };
            status.isReadyToPrint = !(status.isPaused || status.isHeadOpen || status.isPaperOut || status.isReceiveBufferFull || status.isRibbonOut);
            return status;
        }
    }

    public static class ZebraPrinterFactory
    {
        public static ZebraPrinter GetLinkOsPrinter(ConnectionA connection, PrinterLanguage language)
        {
            return new ZebraPrinter(connection);
        }

        public static ZebraPrinter GetInstance(PrinterLanguage language, ConnectionA connection)
        {
            return new ZebraPrinter(connection);
        }
    }
}

namespace Zebra.Sdk.Printer.Discovery
{
    public class DiscoveredUsbPrinter
    {
        public string Address { get; set; }
        public Dictionary<string, string> DiscoveryDataMap { get; } = new Dictionary<string, string>();
    }

    public static class UsbDiscoverer
    {
        // The printers are the files in the folder named by USB_PRINTERS_DIR (by default /dev/usb), less their status files.
        public static List<DiscoveredUsbPrinter> GetZebraUsbPrinters()
        {
            string folder = Environment.GetEnvironmentVariable("USB_PRINTERS_DIR") ?? "/dev/usb";
            return Directory.GetFiles(folder).Where(f => !f.EndsWith(".status")).OrderBy(f => f)
                .Select(f => new DiscoveredUsbPrinter { Address = Path.GetFullPath(f), DiscoveryDataMap = { ["MODEL"] = Path.GetFileName(f) } })
                .ToList();
        }
    }
}
