/*
 * Describes a country record: its codes, dialing prefixes, names, regions, languages, currency,
 * week start and a nested Geo with coordinates and bounds. Every property wraps a field with no
 * checks, so unset strings, lists and geo stay null and postal_code stays false. List properties
 * hand out and take the same List instances, so a caller who changes a returned list changes what
 * this object holds.
 */
using System.Collections.Generic;

namespace LorraRo.Models
{
	public class UserLocation_IpGeoLocation
	{
		private string _continent;
		private string _addressFormat;
		private string _alpha2;
		private string _alpha3;
		/// <summary>
		/// country_code is a separate string from alpha2 and alpha3, and no setter keeps the three
		/// codes consistent.
		/// </summary>
		private string _countryCode;
		private string _internationalPrefix;
		private string _ioc;
		private string _gec;
		private string _name;
		/// <summary>
		/// Lengths of national destination codes as integers; it stays null until set, which is not
		/// the same as an empty list.
		/// </summary>
		private List<int> _nationalDestinationCodeLengths;
		private List<int> _nationalNumberLengths;
		private string _nationalPrefix;
		private string _number;
		private string _region;
		private string _subregion;
		private string _worldRegion;
		private string _unLocode;
		private string _nationality;
		/// <summary>
		/// A bool here, while UserLocation_IpLocate keeps postal_code as a string, so the two
		/// values cannot be copied across directly.
		/// </summary>
		private bool _postalCode;
		private List<string> _unofficialNames;
		private List<string> _languagesOfficial;
		private List<string> _languagesSpoken;
		/// <summary>
		/// Links to a Geo, which may in turn link to a Bounds; reaching a corner such as
		/// geo.bounds.northeast.lat needs a null check at each level.
		/// </summary>
		private Geo _geo;
		/// <summary>
		/// Stored as a free string, so any code format is up to whoever sets it.
		/// </summary>
		private string _currencyCode;
		private string _startOfWeek;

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

		public string address_format
		{
			get
			{
				return this._addressFormat;
			}
			set
			{
				this._addressFormat = value;
			}
		}

		public string alpha2
		{
			get
			{
				return this._alpha2;
			}
			set
			{
				this._alpha2 = value;
			}
		}

		public string alpha3
		{
			get
			{
				return this._alpha3;
			}
			set
			{
				this._alpha3 = value;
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

		public string international_prefix
		{
			get
			{
				return this._internationalPrefix;
			}
			set
			{
				this._internationalPrefix = value;
			}
		}

		public string ioc
		{
			get
			{
				return this._ioc;
			}
			set
			{
				this._ioc = value;
			}
		}

		public string gec
		{
			get
			{
				return this._gec;
			}
			set
			{
				this._gec = value;
			}
		}

		public string name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		public List<int> national_destination_code_lengths
		{
			get
			{
				return this._nationalDestinationCodeLengths;
			}
			set
			{
				this._nationalDestinationCodeLengths = value;
			}
		}

		public List<int> national_number_lengths
		{
			get
			{
				return this._nationalNumberLengths;
			}
			set
			{
				this._nationalNumberLengths = value;
			}
		}

		public string national_prefix
		{
			get
			{
				return this._nationalPrefix;
			}
			set
			{
				this._nationalPrefix = value;
			}
		}

		public string number
		{
			get
			{
				return this._number;
			}
			set
			{
				this._number = value;
			}
		}

		public string region
		{
			get
			{
				return this._region;
			}
			set
			{
				this._region = value;
			}
		}

		public string subregion
		{
			get
			{
				return this._subregion;
			}
			set
			{
				this._subregion = value;
			}
		}

		public string world_region
		{
			get
			{
				return this._worldRegion;
			}
			set
			{
				this._worldRegion = value;
			}
		}

		public string un_locode
		{
			get
			{
				return this._unLocode;
			}
			set
			{
				this._unLocode = value;
			}
		}

		public string nationality
		{
			get
			{
				return this._nationality;
			}
			set
			{
				this._nationality = value;
			}
		}

		/// <summary>
		/// Reads false both when never set and when set to false, so the two cases look the same.
		/// </summary>
		public bool postal_code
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

		public List<string> unofficial_names
		{
			get
			{
				return this._unofficialNames;
			}
			set
			{
				this._unofficialNames = value;
			}
		}

		public List<string> languages_official
		{
			get
			{
				return this._languagesOfficial;
			}
			set
			{
				this._languagesOfficial = value;
			}
		}

		public List<string> languages_spoken
		{
			get
			{
				return this._languagesSpoken;
			}
			set
			{
				this._languagesSpoken = value;
			}
		}

		public Geo geo
		{
			get
			{
				return this._geo;
			}
			set
			{
				this._geo = value;
			}
		}

		public string currency_code
		{
			get
			{
				return this._currencyCode;
			}
			set
			{
				this._currencyCode = value;
			}
		}

		public string start_of_week
		{
			get
			{
				return this._startOfWeek;
			}
			set
			{
				this._startOfWeek = value;
			}
		}
	}
}
