/*
 * Checks CyCustomerDataBackpack against the machine registry. The first test checks that it loads
 * and trims the stored name, company and e-mail, lists the display names of installed clients, and
 * keeps one PC ID across instances. The second checks that entries are tested before they are
 * taken and are written back, so that a new instance reads them.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galdenia.BrileRa.InstallationTracker.Tests
{
    /// <summary>
    /// The assembly runs no tests in parallel: every RegistryTest moves the same Software\Galdenia
    /// trees aside and puts them back, so two tests running at once would see each other's keys.
    /// </summary>
    public class CustomerDataBackpackTests : RegistryTest
    {
        [Fact]
        public void LoadsCustomerDataInstalledProductsAndAPcIdThatStays()
        {
            using (RegistryKey userdata = Registry.LocalMachine.CreateSubKey(USERDATA_KEY))
            {
                userdata.SetValue("Name", "  Ada Lovelace ");
                userdata.SetValue("Company", "Engines Ltd");
                userdata.SetValue("Email", "ada@engines.example");
            }
            using (RegistryKey clients = Registry.LocalMachine.CreateSubKey(@"Software\Galdenia\cyliveupdate\clients"))
            {
                clients.CreateSubKey("creator").SetValue("displayName", "Creator 4.4");
                // A client whose displayName is empty is expected to be left out, so only two
                // names come back.
                clients.CreateSubKey("unnamed").SetValue("displayName", "");
                clients.CreateSubKey("designer").SetValue("displayName", "Designer 5.4");
            }

            CyCustomerDataBackpack first = new CyCustomerDataBackpack();

            Assert.Equal("Ada Lovelace", first.Name);
            Assert.Equal("Engines Ltd", first.Org);
            Assert.Equal("ada@engines.example", first.Email);
            Assert.True(first.IsValidForSending());
            // The names are sorted before comparing, so the test does not depend on the order in
            // which subkeys are listed.
            Assert.Equal(new[] { "Creator 4.4", "Designer 5.4" },
                         first.InstalledProducts.Split(new[] { ", " }, StringSplitOptions.None).OrderBy(name => name));
            Assert.True(first.HasItemsInstalled);
            using (RegistryKey userdata = Registry.LocalMachine.OpenSubKey(USERDATA_KEY))
            {
                Assert.Equal(first.PcId.ToString(), userdata.GetValue("ID"));
            }
            // A second instance must read the same ID back instead of making a new one.
            Assert.Equal(first.PcId, new CyCustomerDataBackpack().PcId);
        }

        [Fact]
        public void CustomerEntriesAreCheckedAndCommittedToTheRegistry()
        {
            CyCustomerDataBackpack backpack = new CyCustomerDataBackpack();
            Assert.False(backpack.IsValidForSending());
            Assert.False(backpack.HasItemsInstalled);

            Assert.True(backpack.SetEmail(" grace@navy.example "));
            // Each malformed address, and null, is refused, and a refusal keeps the address taken
            // before, as the next assertion shows.
            foreach (string malformed in new[] { "grace@navy", "grace.hopper@navy", "grace@.example", "grace@navy.", null })
            {
                Assert.False(backpack.SetEmail(malformed));
            }
            Assert.Equal("grace@navy.example", backpack.Email);
            // An e-mail alone is not enough: sending also needs a name.
            Assert.False(backpack.IsValidForSending());

            Assert.False(backpack.SetName("   "));
            Assert.True(backpack.SetName(" Grace Hopper "));
            backpack.SetCompany(" Navy ");
            Assert.True(backpack.IsValidForSending());
            backpack.CommitDataToRegistry();

            CyCustomerDataBackpack reloaded = new CyCustomerDataBackpack();
            Assert.Equal("Grace Hopper", reloaded.Name);
            Assert.Equal("Navy", reloaded.Org);
            Assert.Equal("grace@navy.example", reloaded.Email);
            Assert.True(reloaded.IsValidForSending());
        }
    }
}
