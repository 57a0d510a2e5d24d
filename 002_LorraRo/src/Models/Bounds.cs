/*
 * Groups two corner points, a Northeast and a Southwest, as one box; both stay null until
 * assigned.
 */
namespace LorraRo.Models
{
	public class Bounds
	{
		private Northeast _northeast;
		private Southwest _southwest;

		public Northeast northeast
		{
			get
			{
				return this._northeast;
			}
			set
			{
				this._northeast = value;
			}
		}

		public Southwest southwest
		{
			get
			{
				return this._southwest;
			}
			set
			{
				this._southwest = value;
			}
		}
	}
}
