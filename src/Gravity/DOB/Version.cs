/*
 * Pairs a built-in version constant with a saved version string.
 */
namespace Gravity.DOB
{
	public class Version
	{
		public const string CurrentVersion = "1.0.3";
		public string saveVersion;
	}
}
