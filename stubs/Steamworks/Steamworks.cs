// Stand-in for Steamworks.NET, the C# binding of the Steam client API (a sign-in and storefront
// service). Steam is not running on this machine: Init() answers false, so the game never
// reaches the stats calls; they answer false as the real API does when Steam is not initialised.
namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }
        public static explicit operator ulong(CGameID that) => that.m_GameID;
    }

    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2,
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate func;

        private Callback(DispatchDelegate func) { this.func = func; }

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);
    }

    public static class SteamAPI
    {
        public static bool Init() => false;
        public static bool IsSteamRunning() => false;
        public static void RunCallbacks() { }
        public static void Shutdown() { }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => new AppId_t(0);
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() => false;

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool SetAchievement(string pchName) => false;
        public static bool StoreStats() => false;
    }
}
