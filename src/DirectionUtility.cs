/*
 * Static helpers over Direction. GetDirection turns a move from a start cell to an end cell into
 * one of the four single directions, checking rows before columns. TurnRight, TurnLeft and
 * ReverseDirection rotate or flip a single direction. GetDirectionFeature maps each combined
 * direction to a code from 0 to 7. Any value outside a method's cases maps to None or 0.
 */
using UnityEngine;
using Gravity.DOB;

public static class DirectionUtility {

    /// <summary>
    /// The codes match the positions of the same names in MapTerrainType (None 0 through Both 7).
    /// Single directions such as Right match no case and fall through to 0, the same code as None.
    /// </summary>
    public static int GetDirectionFeature(Direction direction)
    {
        switch (direction)
        {
            case Direction.None:
                return 0;
            case Direction.LeftForward:
                return 1;
            case Direction.LeftBack:
                return 2;
            case Direction.RightBack:
                return 3;
            case Direction.RightForward:
                return 4;
            case Direction.LeftRight:
                return 5;
            case Direction.ForwardBack:
                return 6;
            case Direction.Both:
                return 7;
        }
        return 0;
    }

    /// <summary>
    /// 获得方向，不能用+或者-来判断, 应该用>或者<
    /// </summary>
    /// <returns>The direction.</returns>
    /// <param name="rowStart">Row start.</param>
    /// <param name="rowEnd">Row end.</param>
    /// <param name="columnStart">Column start.</param>
    /// <param name="columnEnd">Column end.</param>
    public static Direction GetDirection(int rowStart, int rowEnd, int columnStart, int columnEnd)
    {
        // A smaller end row means Forward, so row numbers grow toward Back. Rows are checked
        // first, so a diagonal move from row 3, column 1 to row 1, column 4 gives Forward, and the
        // column change is ignored.
        if (rowStart > rowEnd)
        {
            return Direction.Forward;
        }
        else if (rowStart < rowEnd)
        {
            return Direction.Back;
        }
        else if (columnStart > columnEnd)
        {
            return Direction.Left;
        }
        else if (columnStart < columnEnd)
        {
            return Direction.Right;
        }
        else
        {
            // Start and end in the same cell.
            return Direction.None;
        }
    }

    /// <summary>
    /// Rotates a single direction a quarter turn: Forward→Right→Back→Left→Forward. Combined flags
    /// and None return None.
    /// </summary>
    public static Direction TurnRight(Direction direction)
    {
        switch (direction)
        {
            case Direction.Right:
                return Direction.Back;
            case Direction.Left:
                return Direction.Forward;
            case Direction.Forward:
                return Direction.Right;
            case Direction.Back:
                return Direction.Left;
            default:
                return Direction.None;
        }
    }

    /// <summary>
    /// Rotates the opposite way to TurnRight, so TurnLeft(TurnRight(d)) returns d for each single
    /// direction.
    /// </summary>
    public static Direction TurnLeft(Direction direction)
    {
        switch (direction)
        {
            case Direction.Right:
                return Direction.Forward;
            case Direction.Left:
                return Direction.Back;
            case Direction.Forward:
                return Direction.Left;
            case Direction.Back:
                return Direction.Right;
            default:
                return Direction.None;
        }
    }

    /// <summary>
    /// Swaps opposite sides. Combined flags such as LeftRight are not mirrored and give None.
    /// </summary>
    public static Direction ReverseDirection(Direction direction)
    {
        switch (direction)
        {
            case Direction.Right:
                return Direction.Left;
            case Direction.Left:
                return Direction.Right;
            case Direction.Forward:
                return Direction.Back;
            case Direction.Back:
                return Direction.Forward;
        }
        return Direction.None;
    }
}
