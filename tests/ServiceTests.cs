/*
 * Tests the running service end to end. Each test posts a JSON request to FIP_OtpTrigger, then
 * checks the reply body and status. Some tests then read the MySQL rows the service wrote, through
 * Query, and the alerts written to outbox.jsonl. Two tests call APIcall.callApi directly: once on
 * a port with no listener, and once on a local HttpListener that echoes the request. NewPolicy
 * gives each run fresh policy numbers, so rows from earlier runs never match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using MySqlConnector;
using Xunit;

namespace OTP_Trigger.Tests
{
    /// <summary>
    /// Runs against the service, the database and the alert gateway's stand-in that
    /// stubs/start.sh starts.
    /// </summary>
    public class ServiceTests
    {
        private const string ServiceUrl = "http://127.0.0.1:8080/Service1.svc/FIP_OtpTrigger";
        /// <summary>
        /// The service returns a JSON string, so the expected bodies include the quotes.
        /// </summary>
        private const string Sent = "\"OTP sent successfully.\"";
        private const string Failed = "\"Failed to send OTP. Please try again later.\"";

        private static HttpResponseMessage Post(string mobileNo, params string[] policyNumbers)
        {
            // The OtpRequest property names become the JSON keys the service reads.
            string body = new JavaScriptSerializer().Serialize(new OtpRequest { mobileNo = mobileNo, policyNumbers = policyNumbers.ToList() });
            using (HttpClient client = new HttpClient())
            {
                return client.PostAsync(ServiceUrl, new StringContent(body, Encoding.UTF8, "application/json")).Result;
            }
        }

        private static string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Query(string sql, string value)
        {
            using (MySqlConnection connection = new MySqlConnection("Server=127.0.0.1;Database=otp;User ID=otp;Password=otp"))
            {
                connection.Open();
                MySqlCommand command = new MySqlCommand(sql, connection);
                command.Parameters.AddWithValue("@value", value);
                // Returns null when no row matches.
                return (string)command.ExecuteScalar();
            }
        }

        private static string StoredOtp(string policyNumber)
        {
            return Query("SELECT OTP FROM OTPDetails WHERE PolicyNumber = @value", policyNumber);
        }

        private static string NewPolicy()
        {
            // Yields "T" followed by 32 hex digits.
            return "T" + Guid.NewGuid().ToString("N");
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped at once, so a test
            // can use that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void SendsTheCodeStoresItAndLogsItMasked()
        {
            string policy = NewPolicy();
            // The service joins the policy numbers with an underscore, so "T…" and "P2" are stored
            // and sent as "T…_P2".
            string joined = policy + "_P2";
            Assert.Equal(Sent, Body(Post("9876543210", policy, "P2")));

            string otp = StoredOtp(joined);
            Assert.Matches("^[0-9]{6}$", otp);
            string outbox = Path.Combine(Environment.GetEnvironmentVariable("RUN") ?? "/tmp/otp_trigger", "outbox.jsonl");
            Dictionary<string, string> delivered = File.ReadLines(outbox)
                .Select(line => new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(line))
                .Single(alert => alert["PolicyID"] == joined);
            Assert.Equal("9876543210", delivered["mobileno"]);
            Assert.Equal(otp, delivered["AlertV1"]);

            // The pattern includes the quotes, so it matches only the exact PolicyID value, e.g.
            // "PolicyID":"T…_P2".
            string logged = Query("SELECT RequestMessage FROM TPA_ServiceLog WHERE RequestMessage LIKE CONCAT('%\"PolicyID\":\"', @value, '\"%')", joined);
            Assert.Contains("\"AlertV1\":\"******\"", logged);
            // The logged request has the code replaced by six asterisks and contains no trace of
            // the real code.
            Assert.DoesNotContain(otp, logged);
        }

        [Theory]
        [InlineData("98765", "P1")]
        [InlineData("9876543210")]
        [InlineData("9876543210", "P1", "P 2")]
        public void RejectsInvalidInput(string mobileNo, params string[] policyNumbers)
        {
            HttpResponseMessage response = Post(mobileNo, policyNumbers);
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal("\"Invalid Input.\"", Body(response));
        }

        [Fact]
        public void ReportsAGatewayRejectionAndStillStoresTheCode()
        {
            string policy = NewPolicy();
            // The gateway rejects 1234567890, yet the code must still be stored for the policy.
            Assert.Equal(Failed, Body(Post("1234567890", policy)));
            Assert.Matches("^[0-9]{6}$", StoredOtp(policy));
        }

        [Fact]
        public void CallApiFailsWithTheErrorAloneWhenNothingListens()
        {
            string reply = "unchanged";
            // Nothing listens on this port, so the call fails. The reply then holds the error text
            // alone, without the status and underscore prefix.
            Assert.False(new APIcall().callApi("http://127.0.0.1:" + FreePort() + "/", "{}", ref reply));
            Assert.NotEqual("unchanged", reply);
            Assert.DoesNotMatch("^[0-9]+_", reply);
        }

        [Fact]
        public void CallApiReturnsTheStatusAndTheReply()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                // The listener echoes the request body back unchanged.
                context.Request.InputStream.CopyTo(context.Response.OutputStream);
                context.Response.Close();
            });
            string reply = null;
            Assert.True(new APIcall().callApi(url, "{\"echo\":\"\u20b9\"}", ref reply));
            // The reply is the status code, an underscore, then the body. The rupee sign checks
            // that UTF-8 survives the round trip.
            Assert.Equal("200_{\"echo\":\"\u20b9\"}", reply);
            listener.Stop();
        }
    }
}
