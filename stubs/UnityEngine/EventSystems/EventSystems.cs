// Stands in for the Unity engine: UnityEngine.EventSystems (UIBehaviour, the pointer handler interfaces and
// PointerEventData; only the host sends pointer events).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Only Start and OnDestroy are declared here, while Unity's UIBehaviour also has virtual
    /// Awake, OnEnable and OnDisable.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IInitializePotentialDragHandler : IEventSystemHandler
    {
        void OnInitializePotentialDrag(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 position;
        public Camera pressEventCamera;
    }
}
