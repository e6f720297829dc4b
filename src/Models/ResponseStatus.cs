/*
 * String values written to Status in every response.
 */
namespace ZebraPrintServer.Models
{
    class ResponseStatus
    {
        public const string OK = "ok";
        public const string Error = "error";
    }
}
