// Stand-in for the MAPI profiles library ProfMan, part of the host that loads MineBex: one profile
// for each logged-on session, one "MSUPST MS" service for each of its stores, whose first
// provider's section holds PR_PST_PATH (0x6700001E) = the store's folder path. Collections are
// 1-based; stores in name order.
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Interop.Outlook;

namespace ProfMan
{
    public class Profiles : Dictionary<int, Profile>
    {
        public Profiles()
        {
            foreach (NameSpace session in NameSpace.LoggedOn)
            {
                Add(Count + 1, new Profile(session.ProfilePath));
            }
        }
    }

    public class Profile
    {
        internal Profile(string profilePath)
        {
            Services = new Services();
            foreach (string store in Host.Sorted(Directory.GetDirectories(profilePath)))
            {
                Services.Add(Services.Count + 1, new Service(store));
            }
        }

        public Services Services { get; private set; }
    }

    public class Services : Dictionary<int, Service>
    {
    }

    public class Service
    {
        internal Service(string storePath)
        {
            Dictionary<int, object> section = new Dictionary<int, object> { { 0x6700001E, storePath } };
            Providers = new Dictionary<int, Provider> { { 1, new Provider(section) } };
        }

        public string ServiceName
        {
            get { return "MSUPST MS"; }
        }

        public Dictionary<int, Provider> Providers { get; private set; }
    }

    public class Provider
    {
        internal Provider(Dictionary<int, object> profSect)
        {
            ProfSect = profSect;
        }

        public Dictionary<int, object> ProfSect { get; private set; }
    }
}
