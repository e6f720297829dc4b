/*
 * Accepted ConnectionType values; the connector compares them with exact, case-sensitive string
 * equality.
 */
namespace ZebraPrintServer.Models
{
    public class PrinterConnectionType
    {
        public const string Driver = "driver";
        public const string Direct = "direct";

        public PrinterConnectionType()
        {
        }
    }
}
