namespace Gravity.DOB
{
    /// <summary>
    /// Account operations of the remote server; each answer comes back through ClientNetworkService.
    /// </summary>
    public interface IServerNetworkService
    {
        void CreateAccount(string deviceID);
        void Login(string username, string password);
        void Logout();
        void GetServerVersion();
        void SetPlatformInfo(PlatformInfo info);
    }
}
