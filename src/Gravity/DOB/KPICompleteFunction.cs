/*
 * Comparisons that decide when a KPI counts as complete, plus Never and Always.
 */
namespace Gravity.DOB
{
    public enum KPICompleteFunction
    {
        Never = 0,
        Less = 1,
        LessEqual = 2,
        Greater = 3,
        GreaterEqual = 4,
        Equal = 5,
        NotEqual = 6,
        Always = 7,
    }
}
