namespace LorraRo.Models
{
	/// <summary>
	/// Holds one extreme-ip-lookup answer. Property names match the answer's keys, so a default
	/// Newtonsoft.Json binding fills them.
	/// </summary>
	public class UserLocation_ExtremeIpLookUp
	{
		public string country { get; set; }
		public string region { get; set; }
		public string city { get; set; }
		public string lat { get; set; }
		public string lon { get; set; }
	}
}
