/*
 * When enabled, gives the surface renderer the material that the material manager returns for the
 * current book chapter's material name. It does nothing if the renderer, manager, game state or
 * chapter is missing.
 */
using UnityEngine;

public class BookModelController : MonoBehaviour 
{
    public Renderer surfaceRender;

    void OnEnable()
    {
        if (surfaceRender == null)
        {
            return;
        }
        var materialManager = ModelMaterialManager.Instance;
        if (materialManager == null)
        {
            return;
        }

        var gsm = GameStateManager.Instance;
        if (gsm == null || gsm.BookChapter == null)
        {
            return;
        }

        surfaceRender.material = materialManager.GetMaterialItem(gsm.BookChapter.BookMaterialName);
    }
}
