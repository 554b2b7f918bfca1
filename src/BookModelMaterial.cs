/*
 * Holds a material name. Whenever a different name is set, it replaces the renderer's material
 * with the one the material manager returns for that name, so setting the same name again does no
 * lookup.
 */
using UnityEngine;
using Gravity.DataBinding;

public class BookModelMaterial : MonoBehaviour {
    [SerializeField]
    Renderer modelRender;

    string materialName;
    public string MaterialName
    {
        set
        {
            if (materialName == value)
            {
                return;
            }
            materialName = value;
            ChangeModelMaterial();
        }
        get
        {
            return materialName;
        }
    }
    void ChangeModelMaterial()
    {
        modelRender.material = ModelMaterialManager.Instance.GetMaterialItem(materialName);
    }

}
