/*
 * Same shape as Northeast but a separate type, so the two corners cannot be swapped.
 */
namespace LorraRo.Models
{
	public class Southwest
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
