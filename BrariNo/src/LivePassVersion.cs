/*
 * Holds the build's version numbers as constants; version3Str joins the first three, giving
 * "2.17.0", and versionStr appends the fourth, giving "2.17.0.37266".
 */
namespace BrariNo
{
	public class LivePassVersion
	{
		public const int VERSION_MAJOR = 2;
		public const int VERSION_MINOR = 17;
		public const int VERSION_RELEASE = 0;
		public const int VERSION_SVN = 37266;		

		public LivePassVersion()
		{
			Utils.ReportError("LivePassVersion: is an all-static class");
		}

		public static string versionStr
		{
			get
			{
				return version3Str + "." + VERSION_SVN;
			}
		}
		
		public static string version3Str
		{
			get
			{
				return VERSION_MAJOR + "." + VERSION_MINOR + "." + VERSION_RELEASE ;
			}
		}
	}
}
