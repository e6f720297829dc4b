using System.Web.Http;
using ZebraPrintServer.PrinterConnector;

namespace ZebraPrintServer.Controllers
{
    public class ProcessController : ApiController
    {
        private readonly IPrinterConnector _dc;

        public ProcessController(IPrinterConnector dc)
        {
            _dc = dc;
        }

        [HttpGet, Route("restart")]
        public void  Restart()
        {
            Program.Restart();
        }

        [HttpGet, Route("close")]
        public void Close()
        {
            Program.Close();
        }
    }
}
