// Stand-in for the vendor's software tracker web service, which can't be reached from here. It
// takes the SOAP 1.1 RPC call SetInstallTracker (namespace http://api) that SoftwareTrackerService
// sends, prints one line a call, and answers with how many messages that session has sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace SoftwareTracker
{
    static class Program
    {
        private const string DEFAULT_PREFIX = "http://127.0.0.1:8731/softwaretracker/";
        private static readonly XNamespace API = "http://api";

        /// <summary>
        /// Serves until the process is stopped. The one optional argument is the listener's
        /// prefix, an http address on loopback that ends in '/'.
        /// </summary>
        static void Main(string[] args)
        {
            string prefix = (args.Length > 0) ? args[0] : DEFAULT_PREFIX;
            Dictionary<string, int> messagesBySession = new Dictionary<string, int>();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Software tracker stand-in listening on " + prefix);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    XElement call = XDocument.Load(context.Request.InputStream).Descendants(API + "SetInstallTracker").Single();
                    Dictionary<string, string> fields = call.Elements().ToDictionary(field => field.Name.LocalName, field => field.Value);

                    string session = fields["uniqueSessionID"];
                    int count;
                    messagesBySession.TryGetValue(session, out count);
                    messagesBySession[session] = ++count;

                    Console.WriteLine("{0} session={1} {2}", fields["installPhase"], session,
                                      string.Join(" ", fields.Where(field => field.Key != "installPhase" && field.Key != "uniqueSessionID")
                                                             .Select(field => field.Key + "=\"" + field.Value + "\"")));
                    Reply(context, 200,
                          "<soap:Body soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                          "<tns:SetInstallTrackerResponse xmlns:tns=\"http://api\">" +
                          "<SetInstallTrackerReturn xsi:type=\"xsd:string\">" + count + "</SetInstallTrackerReturn>" +
                          "</tns:SetInstallTrackerResponse></soap:Body>");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Refused a request: " + ex.Message);
                    Reply(context, 500,
                          "<soap:Body><soap:Fault><faultcode>soap:Client</faultcode><faultstring>" +
                          System.Security.SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault></soap:Body>");
                }
            }
        }

        private static void Reply(HttpListenerContext context, int status, string body)
        {
            byte[] response = Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
                "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                body + "</soap:Envelope>");
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(response, 0, response.Length);
            context.Response.Close();
        }
    }
}
