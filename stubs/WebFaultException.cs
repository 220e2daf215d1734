// Stand-in for .NET's System.ServiceModel.Web.WebFaultException<T>, which Mono's
// System.ServiceModel.Web lacks; built into OTP_Trigger.dll only off Windows.
using System.Net;

namespace System.ServiceModel.Web
{
    public class WebFaultException<T> : FaultException<T>
    {
        public WebFaultException(T detail, HttpStatusCode statusCode) : base(detail)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
