namespace MKGlowSystem
{
    /// <summary>
    /// cameras that will be rendered with glow
    /// Selective will glow Renderers between the RenderCamera and the DestinationCamera
    /// Fullscreen will glow everything visible to the camera
    /// </summary>
    public enum MKGlowType
    {
        /// <summary>
        /// Selective glows only renderers between the render and destination cameras; Fullscreen
        /// glows everything visible.
        /// </summary>
        Selective,
        Fullscreen
    }
}
