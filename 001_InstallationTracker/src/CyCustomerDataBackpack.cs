using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Web;
using System.Security.Principal;

using Microsoft.Win32;


namespace Galdenia.BrileRa.InstallationTracker
{
	/// <summary>
	/// CyCustomerDataBackpack is a 'cache' of data about the customer that needs to be preserved across
	/// the duration of the install.
	/// </summary>
	public class CyCustomerDataBackpack
	{
		// Strings to directly access the KVPs in the registry for the customer's data
		private static string ENTRY_USERNAME		= "Name";
		private static string ENTRY_COMPANY			= "Company";
		/// <summary>
		/// Holds the per-machine ID as a Guid string. LoadPcId rewrites it when it is missing or
		/// cannot be parsed.
		/// </summary>
		private static string ENTRY_PCID			= "ID";
		private static string ENTRY_EMAIL			= "Email";
        private static string ENTRY_DISPLAY_NAME    = "displayName";

        /// <summary>
        /// This is a distinguishing character that is used to format a string of names
        /// </summary>
        private static string LIST_DELIM = ", ";

		// Registry keys that must be accessed in order to get the customer's data
		private const string KEY_BRILERA		= "Galdenia\\BrileRa\\Userdata";
		/// <summary>
		/// Each subkey here is one product, and its displayName value feeds the installed-products
		/// list.
		/// </summary>
		private const string KEY_CYLIVEUPDATE		= "Galdenia\\cyliveupdate\\clients";

		// Member variables to store the customer's registry data
		private string m_name;
		private string m_os;
		private bool m_is64BitOS;
		private string m_email;
		private InstallTypes m_installType;
        /// <summary>
        /// Null only until LoadPcId runs. The constructor always leaves it set.
        /// </summary>
        private Guid? m_pcId;
		private string m_company;

		// Member variables to store error checking conditions
		private bool m_initValid;
        /// <summary>
        /// Empty, never null, when no product names are found; HasItemsInstalled relies on that.
        /// </summary>
        private string m_installedProducts;

		/// <summary>
		/// Which type of install the user performed
		/// </summary>
		public enum InstallTypes
		{
			/// <summary>
			/// Sent to the service by name through ToString, so renaming a member changes the
			/// reported value.
			/// </summary>
			Typical = 0,
			Complete,  
			Custom,    
			Repair,    
			Remove   
		}

		/// <summary>
		/// Constructor. Loads data from registry.
		/// </summary>
		public CyCustomerDataBackpack()
		{
            m_installedProducts = "";

            m_is64BitOS     = Is64BitOS();
			m_os            = Environment.OSVersion.VersionString;
			m_name			= string.Empty;
			m_email			= string.Empty;
			m_company		= string.Empty;
			m_initValid		= false;

            // Only relevant for a 64 bit OS
            // In KVP, '\' is interpreted by the OpenSubKey() function as a legit way to retrieve further parsed substrings; i.e., access a subkey
            string keyAccessRoot;
            // The Wow6432Node root is chosen only when both the OS and the running process are
            // 64-bit. Every other combination reads under Software directly.
            if ( m_is64BitOS && Is64BitProcess() )
            {
                keyAccessRoot = @"Software\Wow6432Node";
            }
            else
            {
                keyAccessRoot = @"Software";
            }
            
            // Get the highest node to access the customer's information
            using( Microsoft.Win32.RegistryKey root = RegistryHandler.GetRegistryKey( keyAccessRoot, Microsoft.Win32.Registry.LocalMachine, true ) )
            {
                // Get BrileRa user data KVPs
                using ( Microsoft.Win32.RegistryKey brileraKey = RegistryHandler.AcquireRegistryKey( KEY_BRILERA, root ) )
                {
                    // Both loads tolerate a null key. Reads then return null and writes fail, so a
                    // new ID is generated for this run and is not stored.
                    LoadUserData( brileraKey );
                    LoadPcId( brileraKey );
                }

                // Get list of installed CyProducts
                using ( Microsoft.Win32.RegistryKey cyliveupdateKey = RegistryHandler.GetRegistryKey( KEY_CYLIVEUPDATE, root, false ) )
                {
                    // A missing clients key leaves the product list empty instead of failing the
                    // constructor.
                    if ( cyliveupdateKey != null )
                    {
                        StringBuilder    allProducts  = new StringBuilder();
                        String[]        subKeyNames = cyliveupdateKey.GetSubKeyNames();

                        foreach ( string productKeystring in subKeyNames )
                        {
                            // Released in the finally below whether or not the read succeeds. A
                            // null key reads as null and the product is skipped.
                            Microsoft.Win32.RegistryKey productKey = RegistryHandler.GetRegistryKey( productKeystring, cyliveupdateKey, false );

                            try
                            {
                                String displayName = RegistryHandler.GetRegistryValue( productKey, ENTRY_DISPLAY_NAME );

                                if ( displayName != null && displayName != string.Empty )
                                {
                                    // The delimiter goes only between names. For example, names A
                                    // and B give "A, B", and empty or unreadable names add
                                    // nothing.
                                    if ( allProducts.Length > 0 ) allProducts.Append( LIST_DELIM );
                                    allProducts.Append( displayName );
                                }
                            }
                            finally
                            {
                                if ( productKey != null ) productKey.Dispose();
                            }
                        }

                        m_installedProducts = allProducts.ToString();
                    }
                }
            }
		}

        /// <summary>
        /// Pointer size is 8 bytes only in a 64-bit process and 4 in a 32-bit one.
        /// </summary>
        private static bool Is64BitProcess() 
        {
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Checks to see if the installer is running on a 64 bit environment.
        /// </summary>
        /// <returns></returns>
		private static bool Is64BitOS()
		{
            // http://support.microsoft.com/kb/556009

            // First verify that we're dealing with WOW64
            // This will never be true if we're running on native 32-bit Windows
            string architecture = Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITEW6432" );
            
            // If we're running under WOW64, this will not be null or empty
            if ( architecture == null || architecture == String.Empty )
            {
                // We're running on native Win32
                architecture = Environment.GetEnvironmentVariable( "PROCESSOR_ARCHITECTURE" );
            }
            
            // Anything other than x86, such as AMD64, counts as 64-bit. If both variables are
            // missing the result is x86, so this returns false.
            if ( architecture == null || architecture == String.Empty )
            {
                // These checks failed.  Assume x86 to be safe.
                architecture = "x86";
            }

            return architecture != "x86";
		}

		/// <summary>
		/// Loads user registry data
		/// </summary>
		private void LoadUserData( Microsoft.Win32.RegistryKey regKey )
		{
			SetName( RegistryHandler.GetRegistryValue( regKey, ENTRY_USERNAME ) );
			SetCompany( RegistryHandler.GetRegistryValue( regKey, ENTRY_COMPANY ) );
			SetEmail( RegistryHandler.GetRegistryValue( regKey, ENTRY_EMAIL ) );

			// Only a stored e-mail that passes SetEmail's check marks the data as loaded. Name and
			// company do not count.
			if ( m_email != string.Empty )
            {
				m_initValid = true;
            }
		}

		/// <summary>
		/// Gets the customer PC ID from the registry
		/// </summary>
		/// <param name="regKey"></param>
		private void LoadPcId( Microsoft.Win32.RegistryKey regKey )
		{
            m_pcId = null;

			String pcIdString = RegistryHandler.GetRegistryValue( regKey, ENTRY_PCID );

			// An empty or missing value, or one that is not a valid Guid, falls through to a new
			// ID below.
			if ( pcIdString != null && pcIdString != string.Empty )
			{
				// Turn the PC ID string into a Guid
                try
				{
					m_pcId = new Guid( pcIdString );
                }
                catch
				{
                    // If it fails, we don't care, we'll just make a new one in a second
				}
			}

			if ( m_pcId == null )
			{
                m_pcId = Guid.NewGuid();
				// Persisted so later installs on this machine report the same ID. If the write
				// fails, the new ID lasts only for this instance.
				RegistryHandler.SetRegistryValue( regKey, ENTRY_PCID, m_pcId.ToString() );
			}
		}

		/// <summary>
		/// Sets the customer's name, with some formatting
		/// </summary>
		/// <param name="name"></param>
		public bool SetName( string name )
		{
            // Null leaves the previous name in place. The return tells whether a non-empty name is
            // now held.
            if ( name != null )
            {
                m_name = name.Trim();
            }
			return m_name != string.Empty;
		}

		/// <summary>
		/// Sets the customer's company name, with some formatting
		/// </summary>
		/// <param name="company"></param>
		public void SetCompany( string company )
		{
            if ( company != null )
            {
                m_company = company.Trim();
            }
		}

		/// <summary>
		/// Sets the customer's email, with some formatting and basic validly checking
		/// </summary>
		/// <param name="email"></param>
		public bool SetEmail( string email )
		{
            if ( email == null ) return false;

			// Trim the email and set it
			String emailString = email.Trim();

			if(	emailString.Length > 4 && 
                emailString.Contains( "@" ) && 
				emailString.Contains( "." ) && 
				emailString.LastIndexOf( '.' ) - 1 > emailString.LastIndexOf( '@' ) && 
				emailString.LastIndexOf( '.' ) < emailString.Length - 1 )
			{
				m_email = emailString;
                return true;
			}

            return false;
		}

		/// <summary>
		/// Accessor method to specify what kind of install the user performed
		/// </summary>
		/// <param name="installAction"></param>
		public void SetInstallType( InstallTypes installAction )
		{
			m_installType = installAction;
		}

		/// <summary>
		/// Determines what data exists in the customer backpack and finds where
		/// certain information may have been given by the user. If there is
		/// a customer email in here, this is where the Software Tracker sends
		/// the completion flag.
		/// </summary>
		/// <returns></returns>
		public bool IsValidForSending()
		{
			// When the registry load found a valid e-mail this always returns true. Otherwise both
			// a name and an e-mail must be held.
			if ( !m_initValid )		// This chunk happens if one of the preconditions has been violated. 
			{

                if ( m_name == string.Empty || m_email == string.Empty )
                {
				    return false;	// In this case, there's nowhere to send the customer data.
                }
			}

			return true;
		}
        /// <summary>
        /// Updates the registry with the customer information gathered in the installer.
        /// </summary>
        public void CommitDataToRegistry()
        {
			// Writes only when the registry did not already hold a valid e-mail, so stored data is
			// not overwritten.
			if ( m_initValid == true ) return;
			
			// In KVP, '\' is interpreted by the OpenSubKey() function as a legit way to retrieve further parsed substrings; i.e., access a subkey
            string keyAccessRoot;
            // Same root choice as the constructor, so the write lands in the key that was read.
            if ( m_is64BitOS && Is64BitProcess() )
			{
	            keyAccessRoot = @"Software\Wow6432Node";
			}
			else
			{
	            keyAccessRoot = @"Software";
			}

            using( Microsoft.Win32.RegistryKey localMachine = RegistryHandler.GetRegistryKey( keyAccessRoot, Microsoft.Win32.Registry.LocalMachine, true ) )
            {
                using ( Microsoft.Win32.RegistryKey galdeniaKey = RegistryHandler.AcquireRegistryKey( KEY_BRILERA, localMachine ) )
                {
				    // A null key from a failed create makes each write fail quietly, and no
				    // exception reaches the caller.
				    SaveData( galdeniaKey );
                }
            }

        }

		/// <summary>
		/// Saves registry data
		/// </summary>
		private void SaveData( Microsoft.Win32.RegistryKey brileraKey )
		{
			RegistryHandler.SetRegistryValue( brileraKey, ENTRY_USERNAME,	m_name );
			RegistryHandler.SetRegistryValue( brileraKey, ENTRY_COMPANY,	m_company );
			RegistryHandler.SetRegistryValue( brileraKey, ENTRY_EMAIL,		m_email );
		}

		#region Accessors

        /// <summary>
        /// Since we're grabbing the customer email from a wide variety of registry entries, we shouldn't
        /// update the main one we use to track installs until we actually get to a product registration
        /// that contains an email address. This methods just forces the customer registration to be updated
        /// with the proper one associated with PSoC Designer or PSoC Creator.
        /// </summary>
        /// <param name="email"></param>
        internal void SetRegisteredEmail( String email )
        {
            // Only fills a missing e-mail. An e-mail already held is never replaced.
            if ( m_email == string.Empty )
            {
                SetEmail( email );
                if ( m_email != string.Empty && m_initValid == false )
                {
                    // The commit must run before the flag is set, because CommitDataToRegistry
                    // returns at once when the flag is true.
                    CommitDataToRegistry();
                    m_initValid = true;
                }
            }
        }

        internal String Name
        {
            get { return m_name; }
        }

        internal String Org
        {
            get { return m_company; }
        }

        internal String Email
        {
            get { return m_email; }
        }

        internal String InstalledProducts
        {
            get { return m_installedProducts; }
        }

        /// <summary>
        /// The operating system version that the customer is running
        /// </summary>
        internal String OsVersion
        {
            get { return m_os; }
        }

        /// <summary>
        /// The package type; always empty
        /// </summary>
        internal String PackageType
        {
            get { return ""; }
        }

        /// <summary>
        /// The Guid unique to this PC.
        /// </summary>
        internal Guid? PcId
        {
            get { return m_pcId; }
        }

        /// <summary>
        /// The type of install that we're tracking; Typical, Repair, Custom, etc.
        /// </summary>
        internal InstallTypes InstallType
        {
            get { return m_installType; }
        }

        /// <summary>
        /// Is this machine 64 bit?
        /// </summary>
		internal bool Is64Bit
		{
            get { return m_is64BitOS; }
		}

        /// <summary>
        /// Is the customer's email address a company email address?
        /// </summary>
        internal bool IsCyEmail
        {
            // Case-insensitive suffix match on the end of the address.
            get { return m_email.EndsWith( "@vendor.example", true, System.Globalization.CultureInfo.CurrentCulture ); }
        }

        /// <summary>
        /// Do we have a list of installed CyProducts on this machine?
        /// </summary>
        internal bool HasItemsInstalled
        {
            get { return m_installedProducts != string.Empty; }
        }

        #endregion
    }



    /// <summary>
    /// Represents the data we'll send to the custom web service installed by PSoC Creator 2.1 and PSoC Designer 5.4. It can
    /// also parse data returned from an original Software Tracker request and use it in place of that data.
    /// </summary>
    public class ProductTrackerPayload
    {
		private const string HKCU_NATIVE_REGISTRATION_KEY    = @"Software\Galdenia\Registration";
		private const string HKCU_32_ON_64_REGISTRATION_KEY  = @"Software\Wow6432Node\Galdenia\Registration";

        private const string REGISTERED_USER_VALUE_NAME = "RegisteredUsername";

        // A cache of the data we need to talk about
        internal ProductTrackerPayload( CyCustomerDataBackpack backpack, String productRegistrationGuid, String productBeingUpgraded, String productBeingInstalled, SoftwareTrackerService service )
        {
            // Normalized to empty so the service always receives a string for the upgraded
            // product.
            if ( productBeingUpgraded == null ) productBeingUpgraded = "";

            // Lower-case new Guid that the start and success messages of this install share.
            SessionGuid               = System.Guid.NewGuid().ToString().ToLower();
            RegisteredEmailAddress    = GetRegisteredEmailAddress( productRegistrationGuid );

            // This changes the shared backpack, and may write it to the registry, before any
            // message is sent. Both messages then carry the registered e-mail when the backpack
            // had none.
            backpack.SetRegisteredEmail( RegisteredEmailAddress );

            ProductBeingUpgraded      = productBeingUpgraded;
            ProductBeingInstalled     = productBeingInstalled;

            Service = service;
            DataBackpack = backpack;
        }

        /// <summary>
        /// Some parts of the data in this message will have to be sent a second time
        /// </summary>
        public CyCustomerDataBackpack DataBackpack { get; private set; }

        /// <summary>
        /// Disambiguates the start, retry, success messages
        /// </summary>
        public String SessionGuid { get; private set; }

        /// <summary>
        /// The email that the customer registered with
        /// </summary>
        public String RegisteredEmailAddress { get; private set; }

        /// <summary>
        /// Any product that is being upgraded by BrileRa
        /// </summary>
        public String ProductBeingUpgraded { get; private set; }

        public String ProductBeingInstalled { get; private set; }

        /// <summary>
        /// The web service wrapper that makes the calls to the SW Tracker
        /// </summary>
        internal SoftwareTrackerService Service { get; private set; }


        /// <summary>
        /// Returns empty when the GUID is null or neither key exists, and null when the value could
        /// not be read.
        /// </summary>
        private String GetRegisteredEmailAddress( String productRegistrationGuid )
        {
            String email = "";

            // The native path is tried first, then the 32-on-64 path. The first one that opens is
            // used.
            string[] registryKeys = new string[]{
                HKCU_NATIVE_REGISTRATION_KEY    + @"\" + productRegistrationGuid,
                HKCU_32_ON_64_REGISTRATION_KEY  + @"\" + productRegistrationGuid
            };


            if ( productRegistrationGuid != null )
            {
                using ( Microsoft.Win32.RegistryKey key = RegistryHandler.GetRegistryKey( registryKeys, Registry.CurrentUser, false ) )
                {
                    if ( key != null )
                    {
                        email = RegistryHandler.GetRegistryValue( key, REGISTERED_USER_VALUE_NAME );
                    }
                }
            }

            return email;
        }
    }
}
