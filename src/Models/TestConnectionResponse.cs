/*
 * Connection test reply: ok, or error with the failure message.
 */
namespace ZebraPrintServer.Models
{
    public class TestConnectionResponse : ResponseBaseFields
    {
    }
}
