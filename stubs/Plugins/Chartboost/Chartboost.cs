// Stand-in for the Chartboost ads SDK (ChartboostSDK.Chartboost): never initialised here, so no ads; records the
// data-collection restriction it is told.
namespace ChartboostSDK
{
	public class Chartboost
	{
		static bool initialized;
		public static bool dataCollectionRestricted;
		public static bool isInitialized() { return initialized; }
		public static void restrictDataCollection(bool restrict) { dataCollectionRestricted = restrict; }
	}
}
