// Stand-in for .NET Framework's System.Device.dll (System.Device.Location.GeoCoordinate), which Mono
// does not ship: DeviceDTO's location and 019's GeoCoordinateConverter use only these members.
namespace System.Device.Location
{
	public class GeoCoordinate
	{
		public GeoCoordinate(double latitude, double longitude, double altitude)
		{
			Latitude = latitude;
			Longitude = longitude;
			Altitude = altitude;
		}

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public double Altitude { get; set; }
	}
}
