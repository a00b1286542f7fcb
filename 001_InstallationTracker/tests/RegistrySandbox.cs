using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Galdenia.BrileRa.InstallationTracker.Tests
{
    /// <summary>
    /// Moves a registry subtree out of the way for one test and puts it back afterwards, so that
    /// the tests start from an empty key and leave the registry as they found it.
    /// </summary>
    internal sealed class RegistrySandbox : IDisposable
    {
        private readonly RegistryKey m_hive;
        private readonly string m_path;
        private readonly Snapshot m_saved;

        private sealed class Snapshot
        {
            public readonly Dictionary<string, Tuple<object, RegistryValueKind>> Values = new Dictionary<string, Tuple<object, RegistryValueKind>>();
            public readonly Dictionary<string, Snapshot> SubKeys = new Dictionary<string, Snapshot>();
        }

        public RegistrySandbox(RegistryKey hive, string path)
        {
            m_hive = hive;
            m_path = path;
            using (RegistryKey key = hive.OpenSubKey(path))
            {
                m_saved = (key == null) ? null : Save(key);
            }
            hive.DeleteSubKeyTree(path, false);
        }

        public void Dispose()
        {
            m_hive.DeleteSubKeyTree(m_path, false);
            if (m_saved != null)
            {
                using (RegistryKey key = m_hive.CreateSubKey(m_path))
                {
                    Restore(key, m_saved);
                }
            }
        }

        private static Snapshot Save(RegistryKey key)
        {
            Snapshot snapshot = new Snapshot();
            foreach (string name in key.GetValueNames())
            {
                snapshot.Values[name] = Tuple.Create(key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), key.GetValueKind(name));
            }
            foreach (string name in key.GetSubKeyNames())
            {
                using (RegistryKey subKey = key.OpenSubKey(name))
                {
                    snapshot.SubKeys[name] = Save(subKey);
                }
            }
            return snapshot;
        }

        private static void Restore(RegistryKey key, Snapshot snapshot)
        {
            foreach (KeyValuePair<string, Tuple<object, RegistryValueKind>> value in snapshot.Values)
            {
                key.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
            }
            foreach (KeyValuePair<string, Snapshot> subKey in snapshot.SubKeys)
            {
                using (RegistryKey created = key.CreateSubKey(subKey.Key))
                {
                    Restore(created, subKey.Value);
                }
            }
        }
    }

    /// <summary>
    /// Base of the tests that touch the backpack's keys: the machine's and the user's
    /// Software\Galdenia trees are empty for each test and restored after it.
    /// </summary>
    public abstract class RegistryTest : IDisposable
    {
        protected const string USERDATA_KEY = @"Software\Galdenia\BrileRa\Userdata";

        private readonly RegistrySandbox m_machine = new RegistrySandbox(Registry.LocalMachine, @"Software\Galdenia");
        private readonly RegistrySandbox m_user = new RegistrySandbox(Registry.CurrentUser, @"Software\Galdenia");

        public void Dispose()
        {
            m_machine.Dispose();
            m_user.Dispose();
        }
    }
}
