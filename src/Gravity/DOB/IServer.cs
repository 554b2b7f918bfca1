namespace Gravity.DOB
{
    /// <summary>
    /// A server mode: set up once, run every frame, shut down on quit.
    /// </summary>
    public interface IServer
    {
        void Init();
        void Update();
        void Shutdown();
    }
}
