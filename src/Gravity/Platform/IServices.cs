namespace Gravity.Platform
{
    /// <summary>
    /// The platform services the game reaches without knowing the provider.
    /// </summary>
    public interface IServices
    {
        void StopRecording();
    }
}
