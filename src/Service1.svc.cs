/*
 * Validates a phone number and policy list, draws an unbiased six-digit code, posts it to the
 * alert gateway, then logs the incoming request and the outgoing payload and stores the code. The
 * gateway payload is one nested object graph, and its shared Alertdata instance is masked after
 * sending so only the logged copy shows asterisks. Invalid input surfaces as a 404 fault, other
 * failures as a generic exception, and the gateway reply picks the success or failure message.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace OTP_Trigger
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Service1 : IService1
    {
        public string SendOTP(OtpRequest request)
        {
            // For example ["P1","P2"] becomes "P1_P2", and this joined string is what gets
            // validated, logged and stored.
            string policyNumbers = string.Join("_", request.policyNumbers ?? Enumerable.Empty<string>());
            string mobileNo = request.mobileNo ?? string.Empty;
            // Only the digit count is checked, so "98765-43210" passes, and its digits alone are
            // what gets sent and stored.
            string digitsOnly = new string(mobileNo.Where(char.IsDigit).ToArray());
            string json = string.Empty;
            string alertresponse = string.Empty;
            string apiUrl = ConfigurationManager.AppSettings["AlertApiUrl"];
            string request_input = string.Empty;
            string response_output = string.Empty;
            // The upper bound is exclusive, so codes run from 100000 to 999998 and always have six
            // digits.
            int randomNumber = NextSecureInt(100000, 999999);
            DateTime dateTime = DateTime.Now;
            APIcall alert_call=new APIcall();
            Hashtable sqlParameteralert = new Hashtable();
            DAL dal = new DAL();
            click_req clickRequest = new click_req();
            RTdetails details = new RTdetails();
            Alertdata Alert=new Alertdata();
            details.AppNo = "12345";
            details.alertID = "A6026";
            details.Alert_Mode = "2";
            details.channel_ID = "AccountAggregator";
            details.PolicyID = policyNumbers;
            details.Req_Id = "5";
            Alert.mobileno = digitsOnly;
            Alert.AlertV1 = randomNumber.ToString();
            details.Alertdata = Alert;
            clickRequest.RTdetails= details;
            bool checkmobilenumber = digitsOnly.Length == 10;
            // An empty or missing policy list joins to an empty string, which fails the one-or-more
            // match and leads to the 404 fault.
            bool checkpolicynumber = Regex.IsMatch(policyNumbers, "^[a-zA-Z0-9_\"-]+$");
            if (checkmobilenumber && checkpolicynumber)
            {
                // Trigger the OTP Send
                try
                {
                    request_input = new JavaScriptSerializer().Serialize(request);
                    json= new JavaScriptSerializer().Serialize(clickRequest);
                    alert_call.callApi(apiUrl, json, ref alertresponse);
                    // Alert is the same object clickRequest holds, so this masking must come after the
                    // payload was serialized for sending, and the re-serialization below then logs
                    // asterisks instead of the code.
                    Alert.AlertV1 = "******";
                    string json_logged = new JavaScriptSerializer().Serialize(clickRequest);
                    sqlParameteralert.Clear();
                    sqlParameteralert.Add("@RequestUri", HttpContext.Current.Request.Url.ToString());
                    sqlParameteralert.Add("@RequestMessage", request_input);
                    int logId=dal.execute_sprc_with_return("sp_TPA_InsertServiceLog", sqlParameteralert);
                    sqlParameteralert.Clear();
                    sqlParameteralert.Add("@RequestUri", apiUrl);
                    sqlParameteralert.Add("@RequestMessage", json_logged);
                    int logId1 = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog", sqlParameteralert);
                    sqlParameteralert.Clear();
                    // Both log rows get the same gateway reply, matched by the ids returned from
                    // the two inserts.
                    sqlParameteralert.Add("@Id", logId);
                    sqlParameteralert.Add("@ResMessage", alertresponse);
                    dal.execute_sprc("SP_UpdateLogs", sqlParameteralert);
                    sqlParameteralert.Clear();
                    sqlParameteralert.Add("@Id", logId1);
                    sqlParameteralert.Add("@ResMessage", alertresponse);
                    dal.execute_sprc("SP_UpdateLogs", sqlParameteralert);
                    sqlParameteralert.Clear();
                    sqlParameteralert.Add("@PolicyNumber", policyNumbers);
                    sqlParameteralert.Add("@MobileNumber", digitsOnly);
                    // The real code comes from randomNumber, so the masking above does not affect
                    // what is stored.
                    sqlParameteralert.Add("@OTP", randomNumber.ToString());
                    sqlParameteralert.Add("@OTPCreationtime", dateTime);
                    dal.execute_sprc_with_return("InsertOTP", sqlParameteralert);
                    // Success needs a reply that begins with "200" and has no errorDesc text, and
                    // the code has already been stored either way.
                    if (alertresponse.StartsWith("200") && !alertresponse.Contains("errorDesc"))
                    {
                        response_output = "OTP sent successfully.";

                        return response_output;
                    }
                    else
                    {
                        response_output = "Failed to send OTP. Please try again later.";

                        return response_output;
                    }


                }
                catch (Exception ex)
                {
                    throw new Exception("An unexpected error occurred. Please try again later.");
                }
            }
            else
            {
                throw new WebFaultException<string>("Invalid Input.", System.Net.HttpStatusCode.NotFound);
            }
        }

        private static int NextSecureInt(int minValue, int maxValue)
        {
            uint range = (uint)(maxValue - minValue);
            // limit is the largest multiple of range not above uint.MaxValue; with range 899999,
            // rejecting draws at or past it keeps value % range uniform.
            uint limit = uint.MaxValue - (uint.MaxValue % range);
            byte[] buffer = new byte[4];
            uint value;
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                do
                {
                    rng.GetBytes(buffer);
                    value = BitConverter.ToUInt32(buffer, 0);
                }
                while (value >= limit);
            }
            // Adds an offset in [0, range), so a remainder of 0 gives 100000.
            return minValue + (int)(value % range);
        }
    }
}
