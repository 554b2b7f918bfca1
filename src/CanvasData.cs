/*
 * Asset that describes a canvas layout: a flat node list holding prefab, position, size and
 * metadata, and sections that refer to nodes by list position. OnEnable resolves each section's
 * index list into a children list of the actual Node objects. Unity does not serialize the
 * internal children field, so it is rebuilt on every enable.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewCanvas", menuName = "Gravity/Canvas Data")]
public class CanvasData : ScriptableObject
{
    [System.Serializable]
    public class Node
    {
        public int index;
        public GameObject prefab;

        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public string metadata;

        /// <summary>
        /// Size is set before center, so the rect is centred on anchoredPosition: size (100, 50) at
        /// (0, 0) gives x = -50, y = -25.
        /// </summary>
        public Rect rect
        {
            get
            {
                Rect result = new Rect();
                result.size = this.sizeDelta;
                result.center = this.anchoredPosition;
                return result;
            }
        }

        public override string ToString()
        {
            return string.Format("(Node: {0}_{1})", this.prefab.name, this.index);
        }
    }

    [System.Serializable]
    public class Section
    {
        public int index;
        public List<int> nodeIndexList;

        internal List<Node> children;

        public Section()
        {
            this.nodeIndexList = new List<int>();
        }

        public override string ToString()
        {
            return string.Format("(Section: {0})", this.index);
        }
    }

    public float width;
    public float height;

    public float sectionWidth;
    public float sectionHeight;

    public List<Node> nodeList;
    public List<Section> sectionList;

    void OnEnable()
    {
        // If either list is null, resolving is skipped and every children list stays null.
        if (this.nodeList == null || this.sectionList == null)
            return;

        foreach (var section in this.sectionList)
        {
            section.children = new List<Node>();
            foreach (var nodeIndex in section.nodeIndexList)
            {
                // nodeIndexList holds positions in nodeList, not Node.index values; an
                // out-of-range entry throws.
                var node = this.nodeList[nodeIndex];
                section.children.Add(node);
            }
        }
    }
}
