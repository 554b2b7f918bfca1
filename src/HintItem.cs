using UnityEngine;

/// <summary>
/// Path hint on a map cell: one arm for each open side of the direction, coloured for route
/// highlighting or for the level solution.
/// </summary>
public class HintItem : MonoBehaviour
{
    /// <summary>
    /// Right, Left, Forward and Back, in that order.
    /// </summary>
    public SpriteRenderer[] arms;
    public Color routeColor = Color.white;
    public Color solutionColor = Color.cyan;

    /// <summary>
    /// MapManager sets it back to None when the hint returns to the pool.
    /// </summary>
    public Direction lastSetDirection;

    private static readonly Direction[] sides = { Direction.Right, Direction.Left, Direction.Forward, Direction.Back };

    public void SetDirection(Direction dir, bool routeStyle)
    {
        lastSetDirection = dir;
        for (int i = 0; i < sides.Length; i++)
        {
            arms[i].gameObject.SetActive((dir & sides[i]) != 0);
            arms[i].color = routeStyle ? routeColor : solutionColor;
        }
    }
}
