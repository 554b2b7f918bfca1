/*
 * A contract for metadata that serializes itself to a JSON string.
 */
using Gravity.DOB;
using UnityEngine;

public interface INodeMetadata {
    string GetJson();
}
