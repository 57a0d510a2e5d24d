/*
 * Holds one latitude and longitude pair; both default to 0 and are stored without checks.
 */
namespace LorraRo.Models
{
	public class Northeast
	{
		private double _lat;
		private double _lng;

		public double lat
		{
			get
			{
				return this._lat;
			}
			set
			{
				this._lat = value;
			}
		}

		public double lng
		{
			get
			{
				return this._lng;
			}
			set
			{
				this._lng = value;
			}
		}
	}
}
