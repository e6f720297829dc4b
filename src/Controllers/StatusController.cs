/*
 * Answers GET status with the current UTC time and the assembly version. The time uses the
 * sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, which carries no zone suffix even though the value is
 * UTC.
 */
using System;
using System.Web.Http;
using ZebraPrintServer.Models;
using ZebraPrintServer.Services;

namespace ZebraPrintServer.Controllers
{
    public class StatusController : ApiController
    {
        private readonly IAppVersionService _appVersionSvc;

        public StatusController(IAppVersionService appVersionSvc)
        {
            _appVersionSvc = appVersionSvc;
        }

        [HttpGet, Route("status")]
        public GetStatusResponse GetStatus()
        {
            GetStatusResponse res = new GetStatusResponse
            {
                Data = new GetStatusResponseData
                {
                    ServerTime = DateTime.UtcNow.ToString("s"),
                    VersionInfo = _appVersionSvc.GetVersion()
                }
            };

            return res;
        }
    }
}
