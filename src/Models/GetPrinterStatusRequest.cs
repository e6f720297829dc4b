/*
 * JSON body for the printer status endpoint, naming printer and transport.
 */
namespace ZebraPrintServer.Models
{
    public class GetPrinterStatusRequest
    {
        public string PrinterAddress { get; set; }
        public string ConnectionType { get; set; }
    }
}
