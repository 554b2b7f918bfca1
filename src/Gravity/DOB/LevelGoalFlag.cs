/*
 * Level goals as bit flags, so several reached goals fit in one value, e.g. LevelGoalA|LevelGoalC
 * is 5.
 */
using System;

namespace Gravity.DOB
{
    [Flags]
    public enum LevelGoalFlag
    {
        LevelGoalA = 1,
        LevelGoalB = 2,
        LevelGoalC = 4,
    }
}
