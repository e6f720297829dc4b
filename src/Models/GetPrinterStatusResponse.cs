/*
 * Printer status reply: outcome and message only, with no data payload.
 */
namespace ZebraPrintServer.Models
{
    public class GetPrinterStatusResponse : ResponseBaseFields
    {
    }
}
