/*
 * Whenever MaterialName changes, swaps the renderer's material for the one ModelMaterialManager
 * holds under that name; setting the same name again does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShadowMaterial : MonoBehaviour
{
    [SerializeField]
    private Renderer modelRender;

    public List<string> materialNames;

    private string materialName;

    public String MaterialName
    {
        get { return materialName; }
        set
        {
            if (materialName == value)
                return;
            materialName = value;
            ChangeModelMaterial();
        }
    }



    private void ChangeModelMaterial()
    {
        modelRender.material = ModelMaterialManager.Instance.GetMaterialItem(materialName);
    }
}
