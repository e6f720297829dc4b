/*
 * A plain pair of string properties, Name and Value.
 */
namespace ZebraPrintServer.Models
{
    public class NameWithValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
