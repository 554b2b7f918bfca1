namespace Gravity.Platform
{
    /// <summary>
    /// A callback from the Java side: the handler's name and its argument text.
    /// </summary>
    public class JavaMessage
    {
        public string method;
        public string args;
    }
}
