/*
 * A discovered printer; its Address and ConnectionType can be passed back into requests.
 */
namespace ZebraPrintServer.Models
{
    public class UsbPrinter
    {
        public string Address { get; set; }
        public string ConnectionType { get; set; }
        public string Name { get; set; }
    }
}
