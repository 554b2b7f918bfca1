/*
 * Gachabox kinds passed to IServerService.OpenGachabox, with values fixed at 0 and 1.
 */
namespace Gravity.DOB
{
    public enum GachaboxType
    {
        NormalA = 0,
        NormalB = 1,
    }
}
