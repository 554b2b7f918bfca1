// Stands in for UnityEngine.UI.Extensions.ScrollSnapBase (Unity UI Extensions, with the game's ChildScrollSnapItems):
// the page state of a paged ScrollRect. No dragging or animation: GoToScreen moves to the page at once and raises
// the page-changed and change-ended events.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class ScrollSnapBase : MonoBehaviour
    {
        [System.Serializable]
        public class SelectionPageChangedEvent : UnityEvent<int>
        {
        }

        [System.Serializable]
        public class SelectionChangeEndEvent : UnityEvent<int>
        {
        }

        internal ScrollRect _scroll_rect;

        protected int _currentPage;

        public int StartingScreen = 0;

        public SelectionPageChangedEvent OnSelectionPageChangedEvent = new SelectionPageChangedEvent();

        public SelectionChangeEndEvent OnSelectionChangeEndEvent = new SelectionChangeEndEvent();

        public int CurrentPage
        {
            get { return _currentPage; }
        }

        /// <summary>
        /// One entry per page of the content, in child order (null for a page without an IScrollSnapItem).
        /// </summary>
        internal List<IScrollSnapItem> ChildScrollSnapItems
        {
            get
            {
                var items = new List<IScrollSnapItem>();
                foreach (Transform child in _scroll_rect.content)
                {
                    items.Add(child.GetComponent<IScrollSnapItem>());
                }
                return items;
            }
        }

        protected void Awake()
        {
            _scroll_rect = GetComponent<ScrollRect>();
        }

        protected void Start()
        {
            _currentPage = StartingScreen;
        }

        public void GoToScreen(int screenIndex)
        {
            if (screenIndex >= 0 && screenIndex < _scroll_rect.content.childCount)
            {
                _currentPage = screenIndex;
                OnSelectionPageChangedEvent.Invoke(_currentPage);
                OnSelectionChangeEndEvent.Invoke(_currentPage);
            }
        }
    }
}
