/*
 * Status query outcome; StatusMessage names the first problem found, if any.
 */
namespace ZebraPrintServer.PrinterConnector
{
    public class GetPrinterStatusResult
    {
        public bool ReadyToPrint { get; set; }
        public string StatusMessage { get; set; }
    }
}
