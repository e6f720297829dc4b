/*
 * Supplies the version info for the server status endpoint.
 */
using ZebraPrintServer.Models;

namespace ZebraPrintServer.Services
{
    public interface IAppVersionService
    {
        VersionInfo GetVersion();
    }
}
