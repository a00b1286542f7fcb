/*
 * Checks that ProductTracker's start and success reports reach an HttpListener bound to the
 * configured SoftwareTrackerServiceUrl as two SOAP SetInstallTracker calls that share one session
 * ID and carry the user's registered address. It also checks that the start call still returns a
 * filled payload when no listener is running. A background thread takes the calls, and Answer
 * parses each request into a dictionary of fields, which the test checks after the thread ends.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace Galdenia.BrileRa.InstallationTracker.Tests
{
    public class ProductTrackerTests : RegistryTest
    {
        [Fact]
        public void StartAndSuccessReachTheTrackerAsOneSessionWithTheRegisteredEmail()
        {
            using (RegistryKey userdata = Registry.LocalMachine.CreateSubKey(USERDATA_KEY))
            {
                userdata.SetValue("Name", "Lin Wei");
                userdata.SetValue("Company", "Fab Works");
            }
            // The registered address comes from the current user's Registration key for the
            // product GUID. The test expects it in both calls and also copied into the machine's
            // Email value.
            using (RegistryKey registration = Registry.CurrentUser.CreateSubKey(
                       @"Software\Galdenia\Registration\" + ProductTracker.REG_GUID__PSOC_CREATOR))
            {
                registration.SetValue("RegisteredUsername", "lin@fab.example");
            }

            List<Dictionary<string, string>> calls = new List<Dictionary<string, string>>();
            ProductTrackerPayload payload;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(ConfigurationManager.AppSettings["SoftwareTrackerServiceUrl"]);
                listener.Start();
                // The thread takes exactly two requests, in order, and GetContext blocks until
                // each one arrives.
                Thread tracker = new Thread(() =>
                {
                    for (int call = 1; call <= 2; call++)
                    {
                        calls.Add(Answer(listener.GetContext(), call));
                    }
                });
                tracker.Start();

                CyCustomerDataBackpack backpack = new CyCustomerDataBackpack();
                backpack.SetInstallType(CyCustomerDataBackpack.InstallTypes.Custom);
                payload = ProductTracker.SendInstallStart(backpack, ProductTracker.REG_GUID__PSOC_CREATOR, "Creator 4.3", "Creator 4.4");
                ProductTracker.SendInstallSuccess(payload);
                // Join waits at most 20 seconds for both answers. The calls list is filled on the
                // other thread, so it is read only after Join has returned true.
                Assert.True(tracker.Join(20000));
            }

            // Start must come before Success, as the thread stores the calls in the order they
            // arrive.
            Assert.Equal(new[] { "Start", "Success" }, calls.Select(call => call["installPhase"]));
            foreach (Dictionary<string, string> call in calls)
            {
                Assert.Equal(payload.SessionGuid, call["uniqueSessionID"]);
                Assert.Equal("lin@fab.example", call["registeredAddress"]);
                Assert.Equal("Lin Wei", call["name"]);
                Assert.Equal("Fab Works", call["organization"]);
                Assert.Equal("Custom", call["installationType"]);
                Assert.Equal("Creator 4.3", call["productUpgradedFrom"]);
                Assert.Equal("Creator 4.4", call["productBeingInstalled"]);
            }
            using (RegistryKey userdata = Registry.LocalMachine.OpenSubKey(USERDATA_KEY))
            {
                Assert.Equal("lin@fab.example", userdata.GetValue("Email"));
            }
        }

        [Fact]
        public void StartStillReturnsItsPayloadWhenNothingListens()
        {
            CyCustomerDataBackpack backpack = new CyCustomerDataBackpack();

            // REG_GUID__NA has no Registration key in the emptied user tree, so the registered
            // address is expected to be empty.
            ProductTrackerPayload payload = ProductTracker.SendInstallStart(backpack, ProductTracker.REG_GUID__NA, null, "Creator 4.4");
            ProductTracker.SendInstallSuccess(payload);

            Assert.Same(backpack, payload.DataBackpack);
            // A null upgraded-from product is expected to become an empty string.
            Assert.Equal("", payload.ProductBeingUpgraded);
            Assert.Equal("", payload.RegisteredEmailAddress);
            Assert.Equal(payload.SessionGuid.ToLower(), payload.SessionGuid);
        }

        /// <summary>
        /// Reads one SetInstallTracker call, answers it as the tracker service does, and returns
        /// its fields by name.
        /// </summary>
        private static Dictionary<string, string> Answer(HttpListenerContext context, int call)
        {
            XDocument request = XDocument.Load(context.Request.InputStream);
            XElement method = request.Descendants(XName.Get("SetInstallTracker", "http://api")).Single();
            Dictionary<string, string> fields = method.Elements().ToDictionary(field => field.Name.LocalName, field => field.Value);

            // The reply gives the call's number as SetInstallTrackerReturn: 1 for the start and 2
            // for the success.
            byte[] response = Encoding.UTF8.GetBytes(
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<ns:SetInstallTrackerResponse xmlns:ns=\"http://api\"><SetInstallTrackerReturn>" + call +
                "</SetInstallTrackerReturn></ns:SetInstallTrackerResponse></soap:Body></soap:Envelope>");
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(response, 0, response.Length);
            // Close ends the response, so the client receives the reply written above.
            context.Response.Close();
            return fields;
        }
    }
}
