// Stand-in for the Fabric Crashlytics plug-in, written from its callers: logs what it is asked.
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void SetUserName(string name) => Debug.Log("Crashlytics: user name " + name);

        public static void SetUserIdentifier(string identifier) => Debug.Log("Crashlytics: user identifier " + identifier);
    }
}
