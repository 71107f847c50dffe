namespace TelsaNo.Model
{
	/// <summary>
	/// Geocoding result. Every field except the coordinates can be null.
	/// </summary>
	public class Address
	{
		#region Properties

		#region Latitude

		/// <summary>
		/// The latitude where the placemark occurs.
		/// </summary>
		public double Latitude { get; set; }

		#endregion

		#region Longitude

		/// <summary>
		/// The longitude where the placemark occurs.
		/// </summary>
		public double Longitude { get; set; }

		#endregion

		#region CountryCode

		/// <summary>
		/// The Country code (eg. US) of the countries location. 
		/// </summary>
		public string CountryCode { get; set; }

		#endregion

		#region CountryName

		/// <summary>
		/// The Name of the Country in the result.
		/// </summary>
		public string CountryName { get; set; }

		#endregion

		#region FeatureName

		/// <summary>
		/// The Business or POI name the placemark is associated with, or null if not available.
		/// </summary>
		public string FeatureName { get; set; }

		#endregion

		#region PostalCode

		/// <summary>
		/// The postal code (eg South Africa Code) of the result.
		/// </summary>
		public string PostalCode { get; set; }

		#endregion

		#region SubLocality

		/// <summary>
		/// the Sub-City result (eg. neighborhood).
		/// </summary>
		public string SubLocality { get; set; }

		#endregion

		#region Thoroughfare

		/// <summary>
		/// The street address, or null if not available.
		/// </summary>
		public string Thoroughfare { get; set; }

		#endregion

		#region SubThoroughfare

		/// <summary>
		/// An additional street address info or null if not available.
		/// </summary>
		public string SubThoroughfare { get; set; }

		#endregion

		#region Locality

		/// <summary>
		/// The city the placemark is located in, or null if not available.
		/// </summary>
		public string Locality { get; set; }

		#endregion

		#region AdminArea

		/// <summary>
		/// The administrative area the placemark is associated with, or null if not available.
		/// </summary>
		public string AdminArea { get; set; }

		#endregion

		#region SubAdminArea

		/// <summary>
		/// An additional administrative area info or null if not available.
		/// </summary>
		public string SubAdminArea { get; set; }

		#endregion

		#endregion
	}
}
