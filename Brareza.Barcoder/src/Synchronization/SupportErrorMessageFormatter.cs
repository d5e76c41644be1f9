/*
 * Maps a failed server request to a display message taken from the resource strings. The
 * WebExceptionStatus picks the message. A protocol error with an HTTP response is refined by
 * status code, and some of those messages have the request path formatted into them. Any status
 * not listed falls through to a general connectivity message, so a string is always returned.
 */
using Brareza.Barcoder.Properties;

namespace Brareza.Barcoder.Synchronization
{
    using System.Net;

    /// <summary>
    /// used to create a more user friendly error message
    /// when a request to the server from the device fails
    /// </summary>
    internal class SupportErrorMessageFormatter
    {
        /// <summary>
        /// extracts details about the request failure and creates a more
        /// user friendly error message for display
        /// </summary>
        /// <param name="ex">exception thrown from the request</param>
        /// <returns>a more user friendly message that indicates more about
        /// what happened during the failed request.
        /// </returns>
        public static string GetFriendlyErrorMessage(WebException ex)
        {
            // ex must not be null, because reading Status from a null reference throws
            // NullReferenceException.
            switch (ex.Status)
            {
                case WebExceptionStatus.NameResolutionFailure:
                    return Resources.Sync_Error_WebExceptionStatus_NameResolutionFailure_Problem;

                case WebExceptionStatus.ConnectFailure:
                    return Resources.Sync_Error_WebExceptionStatus_ConnectFailure_Problem;

                case WebExceptionStatus.ReceiveFailure:
                    return Resources.Sync_Error_WebExceptionStatus_ReceiveFailure_Problem;

                case WebExceptionStatus.SendFailure:
                    return Resources.Sync_Error_WebExceptionStatus_SendFailure_Problem;

                case WebExceptionStatus.PipelineFailure:
                    return Resources.Sync_Error_WebExceptionStatus_PipelineFailure_Problem;

                case WebExceptionStatus.RequestCanceled:
                    return Resources.Sync_Error_WebExceptionStatus_RequestCanceled_Problem;

                case WebExceptionStatus.ConnectionClosed:
                    return Resources.Sync_Error_WebExceptionStatus_ConnectionClosed_Problem;

                case WebExceptionStatus.TrustFailure:
                    return Resources.Sync_Error_WebExceptionStatus_TrustFailure_Problem;

                case WebExceptionStatus.SecureChannelFailure:
                    return Resources.Sync_Error_WebExceptionStatus_SecureChannelFailure_Problem;

                case WebExceptionStatus.ServerProtocolViolation:
                    return Resources.Sync_Error_WebExceptionStatus_ServerProtocolViolation_Problem;

                case WebExceptionStatus.KeepAliveFailure:
                    return Resources.Sync_Error_WebExceptionStatus_KeepAliveFailure_Problem;

                case WebExceptionStatus.Timeout:
                    return Resources.Sync_Error_WebExceptionStatus_Timeout_Problem;

                case WebExceptionStatus.ProxyNameResolutionFailure:
                    return Resources.Sync_Error_WebExceptionStatus_ProxyNameResolutionFailure_Problem;

                case WebExceptionStatus.ProtocolError:
                    // The response may be absent or may not be HTTP; either case gives the generic
                    // protocol-error message.
                    HttpWebResponse resp = ex.Response as HttpWebResponse;
                    if (resp == null)
                        return Resources.Sync_Error_WebExceptionStatus_ProtocolError_Problem;

                    string uri = resp.ResponseUri.AbsolutePath;

                    // Every branch of this inner switch returns, including default, so a protocol
                    // error never reaches the connectivity fallback.
                    switch (resp.StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                            return Resources.Sync_Error_WebExceptionStatus_ProtocolError_400_Problem;

                        case HttpStatusCode.Unauthorized:
                            // Only the 401, 403, 404 and 500 messages include the path; the other
                            // codes ignore it.
                            return string.Format(Resources.Sync_Error_WebExceptionStatus_ProtocolError_401_Problem, uri);

                        case HttpStatusCode.Forbidden:
                            return string.Format(Resources.Sync_Error_WebExceptionStatus_ProtocolError_403_Problem, uri);

                        case HttpStatusCode.NotFound:
                            return string.Format(Resources.Sync_Error_WebExceptionStatus_ProtocolError_404_Problem, uri);

                        case HttpStatusCode.ProxyAuthenticationRequired:
                            return Resources.Sync_Error_WebExceptionStatus_ProtocolError_407_Problem;

                        case HttpStatusCode.RequestTimeout:
                            return Resources.Sync_Error_WebExceptionStatus_ProtocolError_408_Problem;

                        case HttpStatusCode.InternalServerError:
                            return string.Format(Resources.Sync_Error_WebExceptionStatus_ProtocolError_500_Problem, uri);

                        case HttpStatusCode.BadGateway:
                            return Resources.Sync_Error_WebExceptionStatus_ProtocolError_502_Problem;

                        case HttpStatusCode.ServiceUnavailable:
                            return Resources.Sync_Error_WebExceptionStatus_ProtocolError_503_Problem;

                        case HttpStatusCode.GatewayTimeout:
                            return Resources.Sync_Error_WebExceptionStatus_ProtocolError_504_Problem;

                        default:
                            return Resources.Sync_Error_WebExceptionStatus_ProtocolError_Problem;
                    }
            }
            // Reached for any status with no case above, such as Success or Pending.
            return Resources.Sync_Error_ConnectivityError_Problem;
        }
    }
}
