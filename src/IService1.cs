/*
 * Declares the JSON POST endpoint FIP_OtpTrigger, whose body binds to OtpRequest and whose plain
 * string reply reports the send outcome.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
namespace OTP_Trigger
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        [WebInvoke(
            UriTemplate = "/FIP_OtpTrigger",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json,
            Method = "POST")]
        string SendOTP(OtpRequest request);
    }
    public class OtpRequest
    {
        public string mobileNo { get; set; }
        /// <summary>
        /// The service joins these with underscores before validating them.
        /// </summary>
        public List<string> policyNumbers { get; set; }
    }
}
