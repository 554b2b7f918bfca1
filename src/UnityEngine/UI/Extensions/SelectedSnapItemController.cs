/*
 * Scales each child of a scroll rect's content by how close it sits horizontally to the viewport
 * centre, so the centred item appears largest. Start caches that centre once in world space and
 * subscribes UpdateScroll to the scroll rect's onValueChanged. The centre is not recomputed later,
 * so it stays fixed if the viewport moves. UpdateScroll pairs the i-th content child with
 * ChildScrollSnapItems[i]. That list needs at least as many entries as the content has children,
 * in the same order.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace UnityEngine.UI.Extensions {
    public class SelectedSnapItemController : MonoBehaviour {

        private ScrollSnapBase scrollSnap;

        private Vector3 centerPosition;

        /// <summary>
        /// World-space horizontal distance from the centre within which an item is enlarged.
        /// </summary>
        [SerializeField] private float horizonOffset = 2.0f;

        /// <summary>
        /// Extra scale added at the exact centre, so the largest scale is 1 + maxScale.
        /// </summary>
        [Tooltip ("max scale delta")]
        [SerializeField] private float maxScale = 0.5f;


        // Use this for initialization
        private void Start () {
            scrollSnap = GetComponent<ScrollSnapBase> ();

            Vector3[] w = new Vector3[4];
            if (scrollSnap._scroll_rect.viewport != null) {
                scrollSnap._scroll_rect.viewport.GetWorldCorners (w);
                // The midpoint of the bottom-left and top-right world corners is the middle of
                // the viewport.
                centerPosition = (w[0] + w[2]) * 0.5f;
            } else {
                // With no viewport assigned, the scroll rect's own rectangle defines the centre.
                scrollSnap._scroll_rect.GetComponent<RectTransform> ().GetWorldCorners (w);
                centerPosition = (w[0] + w[2]) * 0.5f;
            }

            scrollSnap._scroll_rect.onValueChanged.AddListener (UpdateScroll);
        }

        private void UpdateScroll (Vector2 offset) {

            float delta = 0.0f;
            float scale = 1.0f;
            float maxScaleDelta = scale;
            int i = 0;

            foreach (RectTransform c in scrollSnap._scroll_rect.content) {
                delta = centerPosition.x - c.position.x;
                delta = Mathf.Abs (delta);

                // Scale falls off linearly with distance. With horizonOffset 2 and maxScale 0.5, a
                // distance of 0.5 gives (2 - 0.5) / 2 * 0.5 + 1 = 1.375. A distance of 0 gives
                // 1.5, and a distance of 2 or more gives 1.
                if (delta > horizonOffset) {
                    scale = 1.0f;
                } else {
                    delta = (horizonOffset - delta) / horizonOffset;
                    delta *= maxScale;

                    scale = delta + 1f;
                }

                // Only x and y are scaled; z stays 1.
                scrollSnap.ChildScrollSnapItems[i].Content.localScale = new Vector3 (scale, scale, 1.0f);

                if (scale > maxScaleDelta) {
                    maxScaleDelta = scale;
                }

                i++;
            }
        }
    }
}
