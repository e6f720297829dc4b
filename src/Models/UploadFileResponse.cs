/*
 * File upload reply; on error it carries a validation or connector message.
 */
namespace ZebraPrintServer.Models
{
    public class UploadFileResponse : ResponseBaseFields
    {
    }
}
