using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Card slot of the endless page: after a new card is got, the card-got animation plays, then the
/// page is refreshed. The slot effect shows that a story is waiting to be played.
/// </summary>
public class EndlessCardGotController : MonoBehaviour
{
    public GameObject slotFx;
    public float cardGotDuration = 1f;

    static EndlessCardGotController instance;

    public static EndlessCardGotController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<EndlessCardGotController>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void OnDisable()
    {
        instance = null;
    }

    public void UpdateFxState(bool playFx)
    {
        slotFx.SetActive(playFx);
    }

    public void OnNewCardGot(bool playFx, Action done)
    {
        StartCoroutine(PlayCardGot(playFx, done));
    }

    private IEnumerator PlayCardGot(bool playFx, Action done)
    {
        yield return new WaitForSeconds(cardGotDuration);
        UpdateFxState(playFx);
        done();
    }
}
