/*
 * Terrain kinds for map cells. The first eight names match the GetDirectionFeature codes 0 to 7.
 * The Drag, Rotate, Hidden and Pitfall groups repeat those direction pairings, alongside goal,
 * start and invalid markers.
 */
using UnityEngine;

public enum MapTerrainType
{
    None,
    LeftForward,
    LeftBack,
    RightBack,
    RightForward,
    LeftRight,
    ForwardBack,
    Both,
    GoalZone,
    StartPoint,
    DragLeftForward,
    DragLeftBack,
    DragRightBack,
    DragRightForward,
    DragLeftRight,
    DragForwardBack,
    DragBoth,
    DragNone,
    Invalid,
    RotateLeftForward,
    RotateLeftBack,
    RotateRightBack,
    RotateRightForward,
    RotateLeftRight,
    RotateForwardBack,
    RotateBoth,
    DragNoneB,
    DragNoneC,
    DragNoneD,
    DragNoneE,
    HiddenLeftForward,
    HiddenLeftBack,
    HiddenRightBack,
    HiddenRightForward,
    HiddenLeftRight,
    HiddenForwardBack,
    HiddenBoth,
    PitfallLeftForward,
    PitfallLeftBack,
    PitfallRightBack,
    PitfallRightForward,
    PitfallLeftRight,
    PitfallForwardBack,
    PitfallBoth,
}
