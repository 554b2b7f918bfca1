/*
 * A pitfall that shows the scene's pitfall sprite. When a collider tagged Player enters, it tells
 * the MainCharacter on that collider's rigidbody and hides itself until ResetItem reactivates it.
 */
using UnityEngine;

public class PitfallItem : MonoBehaviour
{
    public BlockItem owner;
    public SpriteRenderer spriteRender;

    private void Start()
    {
        if(spriteRender == null)
            spriteRender = GetComponentInChildren<SpriteRenderer>();
        spriteRender.sprite = SceneResourceController.Instance.pitfallResource;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;
        var mainCharacter = other.attachedRigidbody.GetComponent<MainCharacter>();
        if (mainCharacter)
            mainCharacter.CollidePitfall();
        Kill();
    }

    void Kill()
    {
        gameObject.SetActive(false);
    }

    public void ResetItem()
    {
        gameObject.SetActive(true);
    }
}
