/*
 * Startup settings; UseDummyPrinter selects the printer connector that needs no hardware.
 */
namespace ZebraPrintServer
{
    public interface IAppConfig
    {
        bool UseDummyPrinter { get; set; }
    }

    public class AppConfig : IAppConfig
    {
        public bool UseDummyPrinter { get; set; }
    }
}
