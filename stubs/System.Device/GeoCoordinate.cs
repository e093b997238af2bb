// Stands in for System.Device.Location.GeoCoordinate of the .NET Framework's System.Device.dll,
// which Mono does not ship; only the members the product uses.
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
