/*
 * Adds a typed Data payload to the shared status and message fields.
 */
namespace ZebraPrintServer.Models
{
    public class ResponseBase<TData> : ResponseBaseFields
    {
        public TData Data { get; set; }
    }
}
