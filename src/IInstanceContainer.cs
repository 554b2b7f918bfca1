/*
 * A contract for an owner that takes back a finished GameObject. ViewFlyItem hands itself here
 * instead of destroying itself.
 */
using UnityEngine;

public interface IInstanceContainer {

    void Recycle(GameObject instance);
}
