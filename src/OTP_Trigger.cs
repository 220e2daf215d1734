/*
 * Sends a JSON body to a URL over HTTP POST and defines the nested request shape that can be
 * serialized into such a body. callApi reports success through its return value and writes either
 * the status and body or an error message into the ref string. click_req holds RTdetails, which
 * carries identifiers, three free fields, an alert mode and an Alertdata holding a mobile number,
 * an email and fifty AlertV string slots.
 */
using System;
using System.Net.Http;
using System.IO;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Web.Script.Serialization;


namespace OTP_Trigger
{
    public class APIcall
    {
        /// <summary>
        /// Posts the body as UTF-8 JSON; returns true only when a response body was read.
        /// </summary>
        public bool callApi(string url, string requestJson, ref string responseText)
        {
            try
            {
                // A URL whose scheme does not produce an HttpWebRequest makes this cast throw, so
                // the catch below turns it into false plus the exception message.
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);

                request.Method = "POST";
                request.ProtocolVersion = System.Net.HttpVersion.Version11;

                request.ContentType = "application/json";
                var data = Encoding.UTF8.GetBytes(requestJson);
                // The length is the UTF-8 byte count, not the character count: "é" is one
                // character but two bytes. It must be set before the request stream is opened.
                request.ContentLength = data.Length;
                // The timeout is in milliseconds, so 180000 is three minutes. Running past it
                // raises a WebException that lands in the catch.
                request.Timeout = 180000;
                using (var requestStream = request.GetRequestStream())
                {
                    // Returning here leaves responseText unchanged from what the caller passed in.
                    if (requestStream == null)
                        return false;

                    requestStream.Write(data, 0, data.Length);
                    requestStream.Close();
                }

                // For 4xx and 5xx statuses GetResponse throws a WebException, so those calls reach
                // the catch and the server's body is not read here.
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse())
                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    int responseStatusCode = (int)response.StatusCode;
                    string responseFeed = reader.ReadToEnd();

                    // A 200 reply with body {"ok":1} yields "200_{"ok":1}". The status is always
                    // prefixed, so callers can split at the first underscore.
                    responseText = responseStatusCode.ToString() + "_" + responseFeed;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // On failure only the message is stored, with no status prefix, so callers must
                // check the return value before parsing responseText.
                responseText = ex.Message;
                return false;
            }

        }

    }

    /// <summary>
    /// Every property is a nullable string with no validation. Slots left unset stay null.
    /// </summary>
    public class Alertdata
    {
        public string mobileno { get; set; }
        public string emailId { get; set; }
        public string AlertV1 { get; set; }
        public string AlertV2 { get; set; }
        public string AlertV3 { get; set; }
        public string AlertV4 { get; set; }
        public string AlertV5 { get; set; }
        public string AlertV6 { get; set; }
        public string AlertV7 { get; set; }
        public string AlertV8 { get; set; }
        public string AlertV9 { get; set; }
        public string AlertV10 { get; set; }
        public string AlertV11 { get; set; }
        public string AlertV12 { get; set; }
        public string AlertV13 { get; set; }
        public string AlertV14 { get; set; }
        public string AlertV15 { get; set; }
        public string AlertV16 { get; set; }
        public string AlertV17 { get; set; }
        public string AlertV18 { get; set; }
        public string AlertV19 { get; set; }
        public string AlertV20 { get; set; }
        public string AlertV21 { get; set; }
        public string AlertV22 { get; set; }
        public string AlertV23 { get; set; }
        public string AlertV24 { get; set; }
        public string AlertV25 { get; set; }
        public string AlertV26 { get; set; }
        public string AlertV27 { get; set; }
        public string AlertV28 { get; set; }
        public string AlertV29 { get; set; }
        public string AlertV30 { get; set; }
        public string AlertV31 { get; set; }
        public string AlertV32 { get; set; }
        public string AlertV33 { get; set; }
        public string AlertV34 { get; set; }
        public string AlertV35 { get; set; }
        public string AlertV36 { get; set; }
        public string AlertV37 { get; set; }
        public string AlertV38 { get; set; }
        public string AlertV39 { get; set; }
        public string AlertV40 { get; set; }
        public string AlertV41 { get; set; }
        public string AlertV42 { get; set; }
        public string AlertV43 { get; set; }
        public string AlertV44 { get; set; }
        public string AlertV45 { get; set; }
        public string AlertV46 { get; set; }
        public string AlertV47 { get; set; }
        public string AlertV48 { get; set; }
        public string AlertV49 { get; set; }
        public string AlertV50 { get; set; }
    }

    /// <summary>
    /// The wrapper gives the payload a single top-level RTdetails member, whose property name
    /// matches its type name.
    /// </summary>
    public class click_req
    {
        public RTdetails RTdetails { get; set; }
    }

    public class RTdetails
    {
        public string PolicyID { get; set; }
        public string AppNo { get; set; }
        public string alertID { get; set; }
        public string channel_ID { get; set; }
        public string Req_Id { get; set; }
        public string field1 { get; set; }
        public string field2 { get; set; }
        public string field3 { get; set; }      
        public string Alert_Mode { get; set; }
        public Alertdata Alertdata { get; set; }
    }
}
