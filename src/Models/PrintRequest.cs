/*
 * JSON body of the print endpoint: printer address, transport and ZPL text.
 */
namespace ZebraPrintServer.Models
{
    public class PrintRequest
    {
        public string Printer { get; set; }
        public string ConnectionType { get; set; }
        public string Zpl { get; set; }
    }
}
