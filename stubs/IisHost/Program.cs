/*
 * Stand-in for IIS, which can't run here (and Debian's xsp4 crashes at its start): hosts
 * OTP_Trigger.Service1 under Mono in an ASP.NET application domain for src/, so that Web.config is
 * the configuration. For each call it does what IIS's ASP.NET compatibility mode and .NET's webHttp
 * do and Mono's WCF doesn't: HttpContext.Current holds the incoming request, and a
 * WebFaultException answers with its status code and its detail as JSON.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace IisHost
{
    public class Program : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/Service1.svc";
            string site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            Program host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", site);
            host.Open(address);
            Console.WriteLine("Service1 listens at " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        private ServiceHost serviceHost;

        public void Open(string address)
        {
            serviceHost = new ServiceHost(typeof(OTP_Trigger.Service1), new Uri(address));
            foreach (ServiceEndpoint endpoint in serviceHost.Description.Endpoints)
                endpoint.Behaviors.Add(new IisBehavior());
            serviceHost.Open();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class IisBehavior : IEndpointBehavior, ICallContextInitializer, IErrorHandler
    {
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
                operation.CallContextInitializers.Add(this);
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Insert(0, this);
        }

        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
        {
            Uri url = message.Headers.To;
            HttpContext.Current = new HttpContext(
                new HttpRequest("", url.GetLeftPart(UriPartial.Path), url.Query.TrimStart('?')),
                new HttpResponse(TextWriter.Null));
            return null;
        }

        public void AfterInvoke(object correlationState)
        {
            HttpContext.Current = null;
        }

        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // By name, since off Windows the type is OTP_Trigger's own stand-in.
            Type type = error.GetType();
            if (type.Name != "WebFaultException`1")
                return;
            object detail = type.GetProperty("Detail").GetValue(error);
            fault = Message.CreateMessage(version, null, detail, new DataContractJsonSerializer(detail.GetType()));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            HttpResponseMessageProperty response = new HttpResponseMessageProperty();
            response.StatusCode = (HttpStatusCode)type.GetProperty("StatusCode").GetValue(error);
            response.Headers[HttpResponseHeader.ContentType] = "application/json";
            fault.Properties.Add(HttpResponseMessageProperty.Name, response);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }
}
