/*
 * Print endpoint reply: outcome and error message only.
 */
namespace ZebraPrintServer.Models
{
    public class PrintResponse : ResponseBaseFields
    {
    }
}
