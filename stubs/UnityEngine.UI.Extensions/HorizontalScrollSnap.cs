// Stands in for UnityEngine.UI.Extensions.HorizontalScrollSnap (Unity UI Extensions): the horizontal ScrollSnapBase.
namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : ScrollSnapBase
    {
    }
}
