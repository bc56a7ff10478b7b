using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace testShell.Coment
{
    public class BaseHttpClient
    {
        public HttpClient httpClient { get; set; }

        public BaseHttpClient()
        {
            httpClient = new HttpClient();
        }

        /// <summary>
        /// Runs the request and returns its result, or default (null) when it throws. The await
        /// does not come back to the caller's context, so a caller may block on the result.
        /// </summary>
        public async Task<T> Execute<T>(Func<Task<T>> func)
        {
            try
            {
                return await func().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
