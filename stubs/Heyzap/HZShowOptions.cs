// Stands in for Heyzap.HZShowOptions and HZIncentivizedShowOptions (Heyzap ads SDK): the tag an ad is shown for.
namespace Heyzap
{
    public class HZShowOptions
    {
        public string Tag { get; set; }
    }

    public class HZIncentivizedShowOptions : HZShowOptions
    {
    }
}
