/*
 * Payload of the server status reply: UTC timestamp text and assembly version.
 */
namespace ZebraPrintServer.Models
{
    public class GetStatusResponseData
    {
        public string ServerTime { get; set; }
        public VersionInfo VersionInfo { get; set; }
    }
}
