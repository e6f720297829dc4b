/*
 * Exposes GET endpoints that signal the hosting process to restart or to shut down through
 * Program's static methods; the actual stop or relaunch happens afterwards on Program's main
 * thread.
 */
using System.Web.Http;
using ZebraPrintServer.PrinterConnector;

namespace ZebraPrintServer.Controllers
{
    public class ProcessController : ApiController
    {
        private readonly IPrinterConnector _printerConnector;

        public ProcessController(IPrinterConnector printerConnector)
        {
            _printerConnector = printerConnector;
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
