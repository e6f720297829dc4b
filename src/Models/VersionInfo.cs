/*
 * Version numbers; Version is Major.Minor.Patch text, with Patch taken from the assembly's Build
 * number.
 */
namespace ZebraPrintServer.Models
{
    public class VersionInfo
    {
        public string Version { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Patch { get; set; }
    }
}
