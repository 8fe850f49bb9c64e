using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Text;

namespace MISADEX.CR.CPL
{
    public static class Utils
    {
        /// <summary>
        /// Serialises obj with Json.NET into an application/json response with the given status.
        /// </summary>
        public static HttpResponseMessage JsonToHttpResponseFormatter<T>(T obj, HttpStatusCode code = HttpStatusCode.OK)
        {
            return new HttpResponseMessage(code)
            {
                Content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json")
            };
        }
    }
}
