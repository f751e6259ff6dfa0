// Stand-in for the vendor's licence server, which can't be reached here.
// It refuses every licence ID, always.
namespace Norralio.Licensing
{
	public class LicenseServer
	{
		public static bool Confirm(string license_id)
		{
			return false;
		}
	}
}
