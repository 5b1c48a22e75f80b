using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuadaTix.Framework
{
    public class RequestManager : Singleton<RequestManager>
    {
        /// <summary>
        /// A synchronous GET through the process's default proxy setting as it stands, so the callback
        /// runs on the caller's thread: Success and the body, or the failure's status and an empty
        /// string.
        /// </summary>
        public void DoRequest(string url, Action<WebExceptionStatus, string> callback)
        {
            WebExceptionStatus status = WebExceptionStatus.Success;
            string body = string.Empty;

            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) })
                {
                    body = client.GetStringAsync(url).GetAwaiter().GetResult();
                }
            }
            catch (HttpRequestException e) when (e.StatusCode != null)
            {
                status = WebExceptionStatus.ProtocolError;
            }
            catch (TaskCanceledException)
            {
                status = WebExceptionStatus.Timeout;
            }
            catch (Exception)
            {
                status = WebExceptionStatus.ConnectFailure;
            }

            if (callback != null)
            {
                callback(status, body);
            }
        }
    }
}
