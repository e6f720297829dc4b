/*
 * Status defaults to ok, so a response reports success unless code changes it.
 */
namespace ZebraPrintServer.Models
{
    public class ResponseBaseFields
    {
        public string Status { get; set; } = ResponseStatus.OK;
        public string ErrorMsg { get; set; }
    }
}
