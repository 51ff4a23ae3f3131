// Stand-in for the CAD host's SDK (not the real host): the globals a host program sets for its
// extensions. Both stay null until a host sets them.
namespace DXP
{
	public static class GlobalVars
	{
		public static IAnalyticsMonitor AnalyticsMonitor { get; set; }

		/// <summary>
		/// The library open in the library editor; null when none is open.
		/// </summary>
		public static SchLibrary CurrentLibrary { get; set; }
	}

	/// <summary>
	/// The host's feature usage monitor.
	/// </summary>
	public interface IAnalyticsMonitor
	{
		bool GetEnabled();
		void TrackFeature(string feature, string value);
		void TrackFeatureBoolean(string feature, string name, bool value);
		void TrackFeatureValue(string feature, string name, int value);
	}
}
