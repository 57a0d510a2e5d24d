/*
 * Describes the result of looking up one IP address: the address, country, city, continent,
 * coordinates, time zone, postal code, org, asn, subdivision and subdivision2. All values are
 * stored fields with no checks; strings start null and the coordinates start at 0.
 */
namespace LorraRo.Models
{
	public class UserLocation_IpLocate
	{
		private string _ip;
		private string _country;
		private string _countryCode;
		private string _city;
		private string _continent;
		/// <summary>
		/// latitude and longitude default to 0, so an unset pair reads as the real point 0,0 and
		/// cannot be told apart from it.
		/// </summary>
		private double _latitude;
		private double _longitude;
		private string _timeZone;
		/// <summary>
		/// Kept as a string, unlike the bool postal_code of UserLocation_IpGeoLocation.
		/// </summary>
		private string _postalCode;
		private string _org;
		private string _asn;
		private string _subdivision;
		/// <summary>
		/// Separate from subdivision; setting one leaves the other unchanged.
		/// </summary>
		private string _subdivision2;

		public string ip
		{
			get
			{
				return this._ip;
			}
			set
			{
				this._ip = value;
			}
		}

		public string country
		{
			get
			{
				return this._country;
			}
			set
			{
				this._country = value;
			}
		}

		public string country_code
		{
			get
			{
				return this._countryCode;
			}
			set
			{
				this._countryCode = value;
			}
		}

		public string city
		{
			get
			{
				return this._city;
			}
			set
			{
				this._city = value;
			}
		}

		public string continent
		{
			get
			{
				return this._continent;
			}
			set
			{
				this._continent = value;
			}
		}

		public double latitude
		{
			get
			{
				return this._latitude;
			}
			set
			{
				this._latitude = value;
			}
		}

		public double longitude
		{
			get
			{
				return this._longitude;
			}
			set
			{
				this._longitude = value;
			}
		}

		public string time_zone
		{
			get
			{
				return this._timeZone;
			}
			set
			{
				this._timeZone = value;
			}
		}

		public string postal_code
		{
			get
			{
				return this._postalCode;
			}
			set
			{
				this._postalCode = value;
			}
		}

		public string org
		{
			get
			{
				return this._org;
			}
			set
			{
				this._org = value;
			}
		}

		public string asn
		{
			get
			{
				return this._asn;
			}
			set
			{
				this._asn = value;
			}
		}

		public string subdivision
		{
			get
			{
				return this._subdivision;
			}
			set
			{
				this._subdivision = value;
			}
		}

		public string subdivision2
		{
			get
			{
				return this._subdivision2;
			}
			set
			{
				this._subdivision2 = value;
			}
		}
	}
}
