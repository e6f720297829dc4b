using System.Reflection;
using ZebraPrintServer.Models;

namespace ZebraPrintServer.Services
{
    public class AppVersionService : IAppVersionService
    {
        public VersionInfo GetVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            string versionStr = $"{version.Major}.{version.Minor}.{version.Build}";

            VersionInfo ret = new VersionInfo
            {
                Version = versionStr,
                Major = version.Major,
                Minor = version.Minor,
                Patch = version.Build
            };

            return ret;
        }
    }
}
