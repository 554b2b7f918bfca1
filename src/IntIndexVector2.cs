/*
 * A serializable pair of row and column indices.
 */
using System;
using DarkTonic.MasterAudio;
using Gravity.DataBinding;
using DG.Tweening;
using UnityEngine;

[Serializable]
public struct IntIndexVector2
{
    public int rowIndex;
    public int columnIndex;
}
