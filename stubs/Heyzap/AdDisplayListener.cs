// Stands in for the Heyzap ads SDK's display listener: the SDK's callback with an ad state and tag.
namespace Heyzap
{
    public delegate void AdDisplayListener(string state, string tag);
}
