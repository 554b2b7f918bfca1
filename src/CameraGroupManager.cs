/*
 * Keeps named camera entries set in the inspector and lets other code look them up to toggle, move
 * or change the viewport of each camera. Awake fills the lookup dictionary and makes itself the
 * shared instance. OnDisable clears that instance, after which GetInstance searches the scene
 * again.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraGroupManager : MonoBehaviour
{
	public const string ThreeDModelCamera = "3DModelCamera";
	public const string ModelTopCamera = "ModelTopCamera";

    [System.Serializable]
    public class CameraGroupItem
    {
        public string groupName;
        public bool initEnable;
        public Camera camera;
        public float depth;
    }

    [Header("Camera Group Args")]
    public CameraGroupItem[] cameraGroup;
    public float overrideDepth;

    private Dictionary<string, CameraGroupItem> cameraGroupDictionary;

    private static CameraGroupManager instance;

    /// <summary>
    /// Finds a manager in the scene when no instance is set; returns null if the scene has none.
    /// </summary>
    public static CameraGroupManager GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<CameraGroupManager>();
        }
        return instance;
    }

    void Awake()
    {
        instance = this;
        cameraGroupDictionary = new Dictionary<string, CameraGroupItem>();
        // Each camera is switched on or off according to initEnable, and its current depth is
        // copied into depth, replacing the serialized value. A repeated groupName makes
        // Dictionary.Add throw.
        foreach (var item in cameraGroup)
        {
            item.camera.gameObject.SetActive(item.initEnable);
            item.depth = item.camera.depth;
            cameraGroupDictionary.Add(item.groupName, item);
        }
    }

    void OnDisable()
    {
        instance = null;
    }

    /// <summary>
    /// Returns null for an unknown name; the setters below ignore unknown names.
    /// </summary>
    public CameraGroupItem GetCameraGroup(string name)
    {
        CameraGroupItem result = null;
        cameraGroupDictionary.TryGetValue(name, out result);
        return result;
    }

    public void SetCameraGroupActive(string name, bool isActive)
    {
        CameraGroupItem cameraGroup = null;
        if(cameraGroupDictionary.TryGetValue(name, out cameraGroup))
        {
            cameraGroup.camera.gameObject.SetActive(isActive);
        }
    }

    public void SetCameraGroupViewPortOffset(string name, Rect rect)
    {
        CameraGroupItem cameraGroup = null;
        if(!cameraGroupDictionary.TryGetValue(name, out cameraGroup))
        {
            return;
        }
        // Skips the assignment when the viewport rect already matches.
        if (cameraGroup.camera.rect == rect)
        {
            return;
        }
        cameraGroup.camera.rect = rect;
    }

    public void SetCameraTransform(string name, Vector3 position, Vector3 rotation, Vector3 scale)
    {
        CameraGroupItem cameraGroup = null;
        if(cameraGroupDictionary.TryGetValue(name, out cameraGroup))
        {
            Transform transform = cameraGroup.camera.transform;
            transform.position = position;
            // Rotation is given as Euler angles in degrees. Position and rotation are set in world
            // space, scale in local space.
            transform.rotation = Quaternion.Euler(rotation);
            transform.localScale = scale;
        }
    }
    
}
