using System;
using Galdenia.BrileRa.InstallationTracker;

namespace InstallationTrackerExample
{
    /// <summary>
    /// Does an installer's part: keeps the customer's data, then reports the start and the success
    /// of one install to the tracker service.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Arguments, each optional: name, company, e-mail.
        /// </summary>
        static void Main(string[] args)
        {
            CyCustomerDataBackpack backpack = new CyCustomerDataBackpack();
            if (args.Length > 0)
            {
                backpack.SetName(args[0]);
            }
            if (args.Length > 1)
            {
                backpack.SetCompany(args[1]);
            }
            if (args.Length > 2 && !backpack.SetEmail(args[2]))
            {
                Console.WriteLine("The e-mail address '{0}' is not valid; it was not taken.", args[2]);
            }
            if (!backpack.IsValidForSending())
            {
                Console.WriteLine("The customer's data needs a name and an e-mail address before it can be sent.");
            }
            backpack.CommitDataToRegistry();
            backpack.SetInstallType(CyCustomerDataBackpack.InstallTypes.Typical);

            ProductTrackerPayload payload = ProductTracker.SendInstallStart(backpack, ProductTracker.REG_GUID__PSOC_CREATOR, null, "Creator 4.4");
            ProductTracker.SendInstallSuccess(payload);

            Console.WriteLine("Install session: " + payload.SessionGuid);
        }
    }
}
