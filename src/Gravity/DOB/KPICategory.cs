/*
 * KPI categories; Common, at 0, is the default and only member.
 */
namespace Gravity.DOB
{
    public enum KPICategory
    {
        Common = 0,
    }
}
