/*
 * How a new KPI value combines with the stored one: Add, Overwrite or Max.
 */
namespace Gravity.DOB
{
    public enum KPIValueOperation
    {
        Add = 0,
        Overwrite = 1,
        Max = 2,
    }
}
