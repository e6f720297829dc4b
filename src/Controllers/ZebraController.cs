/*
 * HTTP endpoints for Zebra printers: sending ZPL, uploading a file behind a text header, listing
 * USB printers, testing a connection and reading printer status. Most actions forward the address
 * and connection type from the request to the injected IPrinterConnector. Each action wraps the
 * outcome in a response whose Status is ok or error. Print, upload and listing catch exceptions
 * and turn them into error responses. The test and status actions have no catch of their own; they
 * rely on the connector returning a failure result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using ZebraPrintServer.Models;
using ZebraPrintServer.PrinterConnector;

namespace ZebraPrintServer.Controllers
{
    public class ZebraController : ApiController
    {
        private readonly IPrinterConnector _printerConnector;

        public ZebraController(IPrinterConnector printerConnector)
        {
            _printerConnector = printerConnector;
        }

        // See https://github.com/zebra/link-os-sdk-dotnet/tree/main/guide/learningCenterExternal/Demos/Demo03/UploadAnyType as an example of the ZPL parsing
        [HttpPost, Route("upload-file")]
        public async Task<UploadFileResponse> UploadFile()
        {
            // All four stay null unless the matching multipart part is present, and the
            // required-fields check below relies on that.
            string printerAddress = null;
            string connectionType = null;
            string fileName = null;
            byte[] fileContent = null;

            // A body that is not multipart form data skips parsing entirely and ends in the
            // required-fields error.
            if (Request.Content.IsMimeMultipartContent("form-data"))
            {
                var provider = new MultipartMemoryStreamProvider();
                // Buffers every part in memory, so the whole file is held before anything is sent.
                await Request.Content.ReadAsMultipartAsync(provider);
                
                for(int i = 0; i < provider.Contents.Count; i++)
                {
                    var content = provider.Contents[i];
                    // Content-Disposition names usually arrive wrapped in quotes, so the quotes
                    // are stripped before comparing. Unknown part names are ignored, and a
                    // repeated name keeps its last value.
                    string name = content.Headers.ContentDisposition.Name.Trim('\"');
                    if(name == "printerAddress")
                    {
                        printerAddress = await content.ReadAsStringAsync();
                    }
                    else if(name == "connectionType")
                    {
                        connectionType = await content.ReadAsStringAsync();
                    }
                    else if(name == "fileName")
                    {
                        fileName = await content.ReadAsStringAsync();
                    }
                    else if(name == "file")
                    {
                        fileContent = await content.ReadAsByteArrayAsync();
                    }
                }
            }

            // Whitespace-only text fields and an empty file count as missing.
            if(string.IsNullOrWhiteSpace(printerAddress) || string.IsNullOrWhiteSpace(connectionType) || string.IsNullOrWhiteSpace(fileName) || fileContent == null || fileContent.Length == 0)
            {
                return new UploadFileResponse
                {
                    Status = ResponseStatus.Error,
                    ErrorMsg = "Printer address, connection type, file name and file content are required"
                };
            }

            try
            {
                // Builds the text header: a command line, a 0000 field, the upper-cased file name,
                // the file length in hex, and another 0000 field.
                List<string> lines = new List<string>();
                lines.Add("! CISDFCRC16");
                lines.Add("0000");
                lines.Add(fileName.ToUpper());
                // Length as uppercase hex left-padded to eight digits; for example, a 1000-byte
                // file gives 000003E8.
                lines.Add(fileContent.Length.ToString("X").PadLeft(8, '0'));
                lines.Add("0000");
                // This empty last entry makes Join end with a newline, which separates the header
                // from the file bytes.
                lines.Add(string.Empty);

                // Environment.NewLine depends on the host OS (CR LF on Windows), so the header's
                // separators follow the machine the server runs on.
                string joinedLines = string.Join(Environment.NewLine, lines);
                // Only the header is encoded here. UTF-8 equals ASCII for plain names, but a
                // non-ASCII file name takes more bytes than it has characters.
                byte[] lineBytes = Encoding.UTF8.GetBytes(joinedLines);

                // Header and file go into one buffer so a single WriteData call sends them
                // together.
                List<byte> allBytesList = new List<byte>();
                allBytesList.AddRange(lineBytes);
                allBytesList.AddRange(fileContent);

                byte[] allBytes = allBytesList.ToArray();
                
                // Connector exceptions, including one for an unsupported connection type, are
                // caught below and returned as an error carrying their message.
                _printerConnector.WriteData(printerAddress, connectionType, allBytes);

                return new UploadFileResponse
                {
                    Status = ResponseStatus.OK
                };
            }
            catch(Exception ex)
            {
                return new UploadFileResponse
                {
                    Status = ResponseStatus.Error,
                    ErrorMsg = ex.Message
                };
            }
        }

        /// <summary>
        /// Sends the ZPL string exactly as given. Any failure is caught and returned with the
        /// exception message, including a missing body, where request is null.
        /// </summary>
        [HttpPost, Route("print")]
        public PrintResponse Print([FromBody] PrintRequest request)
        {
            try
            {
                _printerConnector.SendZpl(request.Printer, request.ConnectionType, request.Zpl);
                return new PrintResponse
                {
                    Status = ResponseStatus.OK
                };
            }
            catch (Exception ex)
            {
                return new PrintResponse
                {
                    Status = ResponseStatus.Error,
                    ErrorMsg = ex.Message
                };
            }
        }

        [HttpGet, Route("printers")]
        public GetUsbPrintersResponse GetUsbPrinters()
        {
            try
            {
                // On success Status is left at its ok default.
                GetUsbPrintersResponse ret = new GetUsbPrintersResponse
                {
                    Data = _printerConnector.GetUsbPrinters().ToArray()
                };

                return ret;
            }
            catch (Exception ex)
            {
                return new GetUsbPrintersResponse
                {
                    Status = ResponseStatus.Error,
                    ErrorMsg = ex.Message
                };
            }
        }

        [HttpPost, Route("printers/test-connection")]
        public TestConnectionResponse TestConnection([FromBody] TestConnectionRequest request)
        {
            // There is no try here; both shown connectors report failures through the result
            // rather than throwing. ErrorMsg stays null on success.
            var result = _printerConnector.TestConnection(request.PrinterAddress, request.ConnectionType);
            
            TestConnectionResponse ret = new TestConnectionResponse();
            ret.Status = result.Success ? ResponseStatus.OK : ResponseStatus.Error;
            ret.ErrorMsg = result.ErrorMessage;

            return ret;
        }

        [HttpPost, Route("printers/get-status")]
        public GetPrinterStatusResponse GetPrinterStatus([FromBody] GetPrinterStatusRequest request)
        {
            // Status is ok only when the printer reports ready; the connector's StatusMessage
            // passes through as ErrorMsg.
            var prnStatus = _printerConnector.GetPrinterStatus(request.PrinterAddress, request.ConnectionType);

            GetPrinterStatusResponse res = new GetPrinterStatusResponse
            {
                Status = prnStatus.ReadyToPrint ? ResponseStatus.OK : ResponseStatus.Error,
                ErrorMsg = prnStatus.StatusMessage
            };

            return res;
        }
    }
}
