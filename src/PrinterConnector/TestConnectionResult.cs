/*
 * Connection test outcome; ErrorMessage is filled only when Success is false.
 */
namespace ZebraPrintServer.PrinterConnector
{
    public class TestConnectionResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
