using System;
using System.Diagnostics;

namespace Galdenia.BrileRa.InstallationTracker
{
    /// <summary>
    /// Track software installations.
    /// </summary>
    public static class ProductTracker
    {
        // REG_GUIDs
        // These values are passed to specify whether we're tracking a PSoC Designer or Creator operation.
        public const String REG_GUID__PSOC_CREATOR    = "a5642b13-e03b-4e5b-aba2-09f62508ce7d";
        public const String REG_GUID__PSOC_DESIGNER   = "3B88B12B-E0E6-4C81-9ED6-FDA770B5C988";
        /// <summary>
        /// Passing this makes the payload skip the registration lookup, which leaves the registered
        /// e-mail empty.
        /// </summary>
        public const String REG_GUID__NA              = null;

        private const String WEB_SERVICE_KEY  = "YOUR_WEB_SERVICE_KEY";
        private const String PHASE_START      = "Start";
        private const String PHASE_SUCCESS    = "Success";


        /// <summary>
        /// Track the start of an install
        /// </summary>
        /// <param name="backpack">The customer's data</param>
        /// <param name="productRegistrationGuid">Registration GUID of the product</param>
        /// <param name="productBeingUpgraded">Upgraded product name/version</param>
        /// <param name="productBeingInstalled">Installed product name</param>
        public static ProductTrackerPayload SendInstallStart( CyCustomerDataBackpack backpack, String productRegistrationGuid, String productBeingUpgraded, String productBeingInstalled )
        {
            SoftwareTrackerService webservice = new SoftwareTrackerService();
            webservice.AllowAutoRedirect = true;
            // In milliseconds. An unreachable service delays each message by about 5 seconds at
            // most instead of stalling the install.
            webservice.Timeout = 5000;

            // Built before the call so that the payload and its session Guid exist even when
            // sending fails.
            ProductTrackerPayload payload = new ProductTrackerPayload( backpack, productRegistrationGuid, productBeingUpgraded, productBeingInstalled, webservice );

            try
            {
                // Arguments are positional and must follow the parameter order of
                // SetInstallTracker. Backpack fields are read now, so SetInstallType must be
                // called before this for the type to appear in the start message.
                payload.Service.SetInstallTracker(
                        WEB_SERVICE_KEY,
                        PHASE_START,
                        payload.SessionGuid,
                        backpack.Email,
                        payload.ProductBeingUpgraded,
                        payload.ProductBeingInstalled,
                        backpack.Name,
                        backpack.Org,
                        backpack.IsCyEmail.ToString(),
                        backpack.PcId.ToString(),
                        backpack.InstallType.ToString(),
                        backpack.PackageType,
                        backpack.InstalledProducts,
                        backpack.HasItemsInstalled.ToString(),
                        backpack.OsVersion,
                        backpack.Is64Bit.ToString()
                    );
            }
            catch ( Exception ex )
            {
                // We want to fail silently, not annoy the user or cause the installer to collapse
                try
                {
                    EventLog.WriteEntry( "BrileRa", string.Format( "Network connection error [START_MSG]: {0}", ex.Message ), EventLogEntryType.Warning );
                }
                catch ( Exception )
                {
                }
            }

            // Return the data so that we can use it later on with the success method
            return payload;
        }



        /// <summary>
        /// Track the successful end of an install
        /// </summary>
        /// <param name="payload">The data returned by SendInstallStart</param>
        public static void SendInstallSuccess( ProductTrackerPayload payload )
        {

            try
            {
                // Reuses the start message's session Guid and reads the backpack as it is now, so
                // changes made since the start, such as the install type, are reported here. A
                // null payload throws inside the try and is only logged.
                payload.Service.SetInstallTracker(
                        WEB_SERVICE_KEY,
                        PHASE_SUCCESS,
                        payload.SessionGuid,
                        payload.DataBackpack.Email,
                        payload.ProductBeingUpgraded,
                        payload.ProductBeingInstalled,
                        payload.DataBackpack.Name,
                        payload.DataBackpack.Org,
                        payload.DataBackpack.IsCyEmail.ToString(),
                        payload.DataBackpack.PcId.ToString(),
                        payload.DataBackpack.InstallType.ToString(),
                        payload.DataBackpack.PackageType,
                        payload.DataBackpack.InstalledProducts,
                        payload.DataBackpack.HasItemsInstalled.ToString(),
                        payload.DataBackpack.OsVersion,
                        payload.DataBackpack.Is64Bit.ToString()
                    );
            }
            catch ( Exception ex )
            {
                // We want to fail silently, not annoy the user or cause the installer to collapse
                try
                {
                    EventLog.WriteEntry( "BrileRa", string.Format( "Network connection error [SUCCESS_MSG]: {0}", ex.Message ), EventLogEntryType.Warning );
                }
                catch ( Exception )
                {
                }
            }
        }
    }

}
