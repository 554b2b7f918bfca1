/*
 * Bit-flag grid directions: four single bits for the sides, with combined values naming pairs of
 * sides and Both holding all four.
 */
using UnityEngine;
using Gravity.DOB;
using System;

[Flags]
public enum Direction {
    None = 0,
    Right = 1,
    Left = 2,
    Forward = 4,
    Back = 8,
    LeftForward = Left | Forward,
    LeftBack = Left | Back,
    RightBack = Right | Back,
    RightForward = Right | Forward,
    LeftRight = Left | Right,
    ForwardBack = Forward | Back,
    Both = Left | Right | Forward | Back,
}
