/*
 * Exposes a serialized RectTransform as the Content of a scroll snap item; its NormalState and
 * SelectedState methods have empty bodies.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions {
    public class ScrollSnapItem : MonoBehaviour, IScrollSnapItem {
        [Header("Target")]
        [SerializeField] RectTransform content;

        public RectTransform Content {
            get {
                return content;
            }
        }

        public void NormalState(){
        }
        public void SelectedState(){
        }
    }
}
