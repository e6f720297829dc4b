/*
 * Printer listing reply whose Data is the array of discovered printers.
 */
namespace ZebraPrintServer.Models
{
    public class GetUsbPrintersResponse : ResponseBase<UsbPrinter[]>
    {

    }
}
