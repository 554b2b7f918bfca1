/*
 * On every enable, waits durration seconds and then deactivates each object in objs; an empty list
 * first gets this GameObject added, so by default the object switches itself off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutoDisableObj : MonoBehaviour
{
    public float durration;
    public List<GameObject> objs;

    void OnEnable()
    {
        if (objs.Count < 1)
        {
            objs.Add(gameObject);
        }
        StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(durration);
        foreach (var gameObj in objs)
        {
            gameObj.SetActive(false);
        }
    }
}
