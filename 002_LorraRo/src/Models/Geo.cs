/*
 * Holds one location: a point as doubles and as strings, its min and max latitude and longitude,
 * and an optional Bounds box. The setters store values without checks, so nothing keeps the point
 * inside the min and max range or keeps the range in line with bounds.
 */
namespace LorraRo.Models
{
	public class Geo
	{
		private double _latitude;
		/// <summary>
		/// Kept as a string apart from latitude; setting one does not update the other, and the
		/// same goes for longitude_dec.
		/// </summary>
		private string _latitudeDec;
		private double _longitude;
		private string _longitudeDec;
		private double _maxLatitude;
		private double _maxLongitude;
		private double _minLatitude;
		private double _minLongitude;
		/// <summary>
		/// Null until assigned, so readers must check it before using its corners.
		/// </summary>
		private Bounds _bounds;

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

		public string latitude_dec
		{
			get
			{
				return this._latitudeDec;
			}
			set
			{
				this._latitudeDec = value;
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

		public string longitude_dec
		{
			get
			{
				return this._longitudeDec;
			}
			set
			{
				this._longitudeDec = value;
			}
		}

		public double max_latitude
		{
			get
			{
				return this._maxLatitude;
			}
			set
			{
				this._maxLatitude = value;
			}
		}

		public double max_longitude
		{
			get
			{
				return this._maxLongitude;
			}
			set
			{
				this._maxLongitude = value;
			}
		}

		public double min_latitude
		{
			get
			{
				return this._minLatitude;
			}
			set
			{
				this._minLatitude = value;
			}
		}

		public double min_longitude
		{
			get
			{
				return this._minLongitude;
			}
			set
			{
				this._minLongitude = value;
			}
		}

		public Bounds bounds
		{
			get
			{
				return this._bounds;
			}
			set
			{
				this._bounds = value;
			}
		}
	}
}
