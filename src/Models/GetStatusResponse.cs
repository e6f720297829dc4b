/*
 * Server status reply whose Data carries the time and the version info.
 */
namespace ZebraPrintServer.Models
{
    public class GetStatusResponse : ResponseBase<GetStatusResponseData>
    {
    }
}
