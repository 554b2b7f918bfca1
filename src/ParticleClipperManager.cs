/*
 * Gives each renderer registered under a clipper its own copy of the renderer's shared material,
 * so a clip rectangle written into the copy does not change objects under other masks.
 * materialDictionary records the first clipper seen for each source material.
 * clipperMaterialDictionary maps each clipper and source-material pair to its copy. The manager is
 * created on first access and forgotten when disabled.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ParticleClipperManager : MonoBehaviour
{
    private static ParticleClipperManager instance;
    public static ParticleClipperManager Instance
    {
        get
        {
            if (!instance)
            {
                // Init must run before any registration, because the dictionaries are built there
                // and not in Awake.
                GameObject go = new GameObject("ParticleClipperManager");
                instance = go.AddComponent<ParticleClipperManager>();
                instance.Init();
            }
            return instance;
        }
    }

    void OnDisable()
    {
        // Clearing the reference makes the next access build a new manager with empty
        // dictionaries.
        instance = null;
    }

    private Dictionary<Material, IClipper> materialDictionary;
    private Dictionary<KeyPair, Material> clipperMaterialDictionary;

    void Init()
    {

        materialDictionary = new Dictionary<Material, IClipper>();
        clipperMaterialDictionary = new Dictionary<KeyPair, Material>();
    }

    public void RegisterClipper(IClipper owner, Renderer render)
    {
        var mat = render.sharedMaterial;
        if (materialDictionary.ContainsKey(mat))
        {
            KeyPair pair = new KeyPair();
            pair.owner = owner;
            pair.material = mat;

            if (materialDictionary[mat] == owner)
            {
                if (clipperMaterialDictionary.ContainsKey(pair))
                {
                    // An entry still holding the source material is replaced by a fresh copy; an
                    // entry already holding a copy is reused, so renderers with the same pair
                    // share one copy.
                    if (clipperMaterialDictionary[pair] == mat)
                    {
                        Material newMat = Instantiate(mat);
                        clipperMaterialDictionary[pair] = newMat;
                    }
                    render.sharedMaterial = clipperMaterialDictionary[pair];
                }
            }
            else
            {
                if (clipperMaterialDictionary.ContainsKey(pair))
                {
                    if (clipperMaterialDictionary[pair] == mat)
                    {
                        Material newMat = Instantiate(mat);
                        clipperMaterialDictionary[pair] = newMat;
                    }
                    render.sharedMaterial = clipperMaterialDictionary[pair];
                }
                else
                {
                    // This clipper is new for a material that another clipper already claimed, so
                    // it gets its own copy.
                    Material newMat = Instantiate(mat);
                    clipperMaterialDictionary.Add(pair, newMat);
                    render.sharedMaterial = newMat;
                }
            }
        }
        else
        {
            KeyPair pair = new KeyPair();
            pair.owner = owner;
            pair.material = mat;

            // First time this source material is seen at all: it is copied, and this clipper is
            // recorded as its owner.
            Material newMat = Instantiate(mat);
            clipperMaterialDictionary.Add(pair, newMat);
            render.sharedMaterial = newMat;
            materialDictionary.Add(mat, owner);
        }
    }

    public void UnRegisterClipper(IClipper owner, Material material)
    {
        KeyPair pair = new KeyPair();
        pair.owner = owner;
        pair.material = material;
        if (clipperMaterialDictionary.ContainsKey(pair))
        {
            clipperMaterialDictionary[pair] = null;
            clipperMaterialDictionary.Remove(pair);
        }

        // Only the clipper recorded as owner of the source material releases that claim.
        if (materialDictionary.ContainsKey(material) && materialDictionary[material] == owner)
        {
            materialDictionary.Remove(material);
        }

    }

    /// <summary>
    /// Dictionary's default comparer uses this IEquatable implementation, so separately created
    /// KeyPair objects with the same owner and material find the same entry.
    /// </summary>
    private class KeyPair : IEquatable<KeyPair>
    {
        public IClipper owner;
        public Material material;

        public bool Equals(KeyPair other)
        {
            return other.owner == owner && other.material == material;
        }

        public override int GetHashCode()
        {
            return owner.GetHashCode() ^ material.GetHashCode();
        }
    }
}
