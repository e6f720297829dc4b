/*
 * JSON body of the connection test endpoint: address and transport.
 */
namespace ZebraPrintServer.Models
{
    public class TestConnectionRequest
    {
        public string PrinterAddress { get; set; }
        public string ConnectionType { get; set; }
    }
}
