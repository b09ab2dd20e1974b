// Stand-in for Microsoft.AppCenter(.Crashes) (the crash/analytics service, not served here): remembers the start
// and the user id it was given.
namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string UserId { get; private set; }

        public static void Start(string appSecret, params Type[] services) => UserId = null;
        public static void SetUserId(string userId) => UserId = userId;
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes { }
}
