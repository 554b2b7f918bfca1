namespace Gravity.Platform.Belverio
{
    /// <summary>
    /// The Facebook user signed in through the Java plugin.
    /// </summary>
    public class LoginInfo
    {
        public string name;
        public string avaterUrl;
    }
}
