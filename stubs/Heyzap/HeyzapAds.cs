// Stands in for Heyzap.HeyzapAds (Heyzap ads SDK): start and the test suite, which have nothing to do here.
namespace Heyzap
{
    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        public static void Start(string publisherID, int options)
        {
        }

        public static void ShowMediationTestSuite()
        {
        }
    }
}
