using System;
using System.Security.Principal;

using Microsoft.Win32;
using System.Diagnostics;


namespace Galdenia.BrileRa.InstallationTracker
{
	/// <summary>
	/// Provisions for accessing and parsing data in the registry
	/// </summary>
	internal static class RegistryHandler
	{
		/// <summary>
		/// Gets a registry key starting at a given root
		/// </summary>
		/// <param name="key"></param>
		/// <param name="regroot"></param>
		/// <param name="needWrite"></param>
		/// <returns></returns>
		internal static Microsoft.Win32.RegistryKey GetRegistryKey( string key, Microsoft.Win32.RegistryKey regroot, bool needWrite )
		{
            string[] keysToAttempt = new string[]{
                key
            };

            return GetRegistryKey( keysToAttempt, regroot, needWrite );
		}

        /// <summary>
        /// Attempts to open a registry key at several locations, sequentially
        /// </summary>
        /// <param name="keysToAttempt">A list of registry key paths to try to open [array index: order of attempt]</param>
        /// <param name="regroot">The hive that the keys stem from</param>
        /// <param name="needWrite">TRUE for writing, otherwise read-only</param>
        /// <returns>A forward-only operation handle for accessing registry keys and values. If NULL, none of the keys exist.</returns>
        internal static Microsoft.Win32.RegistryKey GetRegistryKey( String[] keysToAttempt, Microsoft.Win32.RegistryKey regroot, bool needWrite )
        {
            // The caller owns the returned key and must dispose it.
            Microsoft.Win32.RegistryKey regkey = null;

            // Stops at the first path that opens. A missing path yields null without an exception,
            // while an access error is logged and the next path is tried.
            for ( int i = 0; i < keysToAttempt.Length && regkey == null; i++ )
            {
                try
                {
                    regkey = regroot.OpenSubKey( keysToAttempt[i], needWrite );
                }
                catch ( Exception ex )
                {
                    try
                    {
                        // Writing to the event log can itself fail, for example when the source
                        // cannot be used. That failure is swallowed so lookups never throw.
                        EventLog.WriteEntry( "BrileRa", string.Format( "Unable to access {0}: {1}", keysToAttempt[i], ex.Message ) );
                    }
                    catch ( Exception )
                    {
                    }
                }
            }

            return regkey;
        }

		/// <summary>
		/// Attempts to create a registry key at a root key
		/// </summary>
		/// <param name="key"></param>
		/// <param name="root"></param>
		/// <returns></returns>
		internal static Microsoft.Win32.RegistryKey AcquireRegistryKey( string key, Microsoft.Win32.RegistryKey root )
		{
            Microsoft.Win32.RegistryKey regkey = null;

			try
			{
				// Opens the key writable, creating it and any missing parents if needed. Returns
				// null on failure.
				regkey = root.CreateSubKey( key );
			}
			catch ( Exception ex )
			{
				try
				{
					EventLog.WriteEntry( "BrileRa", string.Format( "Unable to access {0}: {1}", key, ex.Message ) );
				}
				catch ( Exception )
				{
				}
			}

			return regkey;
		}


		/// <summary>
		/// Gets the string given a registry value and key
		/// </summary>
		/// <param name="registryKey"></param>
		/// <param name="entry"></param>
		/// <returns></returns>
		internal static string GetRegistryValue( Microsoft.Win32.RegistryKey registryKey, string entry )
		{
            String value = null;

			try
			{
				Object obj = registryKey.GetValue( entry );
                           
                // A missing value reads as empty, while a read failure, including one on a null
                // key, returns null. Callers check for both.
                if ( obj == null )
                {
					return string.Empty;
                }

                // Non-string values are converted with ToString, so a DWORD of 5 reads as "5".
                value = obj.ToString();
			}
			catch ( Exception ex )
			{
				try
				{
					EventLog.WriteEntry( "BrileRa", string.Format( "Unable to access {0} from {1}: {2}", entry, registryKey.Name, ex.Message ) );
				}
				catch ( Exception )
				{
				}
			}

            return value;
		}



		/// <summary>
		/// Sets the value in a registry entry with value specified by a registry key
		/// </summary>
		/// <param name="registryKey"></param>
		/// <param name="entry"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		internal static bool SetRegistryValue( Microsoft.Win32.RegistryKey registryKey, string entry, string value )
		{
            bool succeeded = false;

			try
			{
				// Stored as a string value. Any failure, including a null key, returns false.
				registryKey.SetValue( entry, value );
                succeeded = true;
			}
			catch ( Exception ex )
			{
				try
				{
					EventLog.WriteEntry( "BrileRa", string.Format( "Unable to access {0} from {1}: {2}", entry, registryKey.Name, ex.Message ) );
				}
				catch ( Exception )
				{
				}
			}
           
            return succeeded;
		}
	}
}
