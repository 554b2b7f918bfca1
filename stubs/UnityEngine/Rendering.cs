// Stands in for the Unity engine: rendering, canvas, audio, animation, particle and physics components as plain
// state holders (nothing is drawn or played).
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float aspect = 16f / 9f;
        public float depth;
        public float orthographicSize = 5;
        public Rect rect = new Rect(0, 0, 1, 1);

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in EngineHost.FindAll(typeof(Camera)))
                {
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// This and the next two methods do no projection: the first two give the point back
        /// unchanged, and the third only divides x and y by the screen size, whereas Unity maps
        /// points through the camera's view and projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting;
        public Camera worldCamera;
        public float planeDistance = 100;
        public int sortingOrder;

        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public sealed class CanvasRenderer : Component
    {
    }

    public class Renderer : Component
    {
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material sharedMaterial;

        public Material material
        {
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { return new[] { sharedMaterial }; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class TrailRenderer : Renderer
    {
        public void Clear()
        {
        }
    }

    public sealed class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        public float startLifetime = 5;

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void Clear()
        {
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
        }
    }

    public sealed class TextMesh : Component
    {
        public string text;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public struct UIVertex
    {
        public Vector3 position;
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        static readonly System.Collections.Generic.List<string> projectLayers = new System.Collections.Generic.List<string>();

        // Unity's built-in layers, then the project's own from 8 on in the order they are first named.
        public static int NameToLayer(string layerName)
        {
            int index = Array.IndexOf(builtIn, layerName);
            if (index >= 0)
            {
                return index;
            }
            // Unity gives -1 for a name no layer has; here any unknown name is taken as a project
            // layer, so this never returns -1.
            if (!projectLayers.Contains(layerName))
            {
                projectLayers.Add(layerName);
            }
            return 8 + projectLayers.IndexOf(layerName);
        }
    }

    public class Collider : Component
    {
        /// <summary>
        /// Only this object is searched, whereas Unity also gives a rigidbody found on a parent.
        /// </summary>
        public Rigidbody attachedRigidbody
        {
            get { return GetComponent<Rigidbody>(); }
        }
    }

    public sealed class CharacterController : Collider
    {
    }

    public sealed class Rigidbody : Component
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool ignoreListenerPause;
        public bool mute;
        public bool playOnAwake = true;
        public float pitch = 1;
        public float time;
        public int timeSamples;
        public float volume = 1;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying = true;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
        public int tagHash;

        public bool IsTag(string tag)
        {
            return tagHash == Animator.StringToHash(tag);
        }
    }

    public class Animator : Behaviour
    {
        public bool fireEvents = true;
        public bool logWarnings = true;
        public RuntimeAnimatorController runtimeAnimatorController;

        public bool isInitialized
        {
            get { return true; }
        }

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name)
            {
                hash = hash * 31 + c;
            }
            return hash;
        }

        /// <summary>
        /// The controller asset's part is the host's: it hears each trigger set and state played, and
        /// puts the animator in a state with EnterState.
        /// </summary>
        public static Action<Animator, string> Cue;

        AnimatorStateInfo currentState;

        public void EnterState(string tag, float normalizedTime)
        {
            currentState = new AnimatorStateInfo { tagHash = StringToHash(tag), normalizedTime = normalizedTime };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return currentState;
        }

        public void Play(string stateName)
        {
            Cue?.Invoke(this, stateName);
        }

        public void Play(string stateName, int layer)
        {
            Cue?.Invoke(this, stateName);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Cue?.Invoke(this, stateName);
        }

        public void SetTrigger(string name)
        {
            Cue?.Invoke(this, name);
        }

        /// <summary>
        /// These parameter setters drop their values, unlike Unity, which stores them for the
        /// controller; only Play and SetTrigger reach Cue.
        /// </summary>
        public void ResetTrigger(string name)
        {
        }

        public void SetBool(string name, bool value)
        {
        }

        public void SetFloat(string name, float value)
        {
        }

        public void SetInteger(string name, int value)
        {
        }

        public void Update(float deltaTime)
        {
        }
    }

    // No keys are ever given, so the curve is the identity.
    [Serializable]
    public class AnimationCurve
    {
        public float Evaluate(float time)
        {
            return time;
        }
    }
}
