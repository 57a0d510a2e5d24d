namespace LorraRo.Models
{
	/// <summary>
	/// One news item as the news calls return it; Json.NET fills it from the answer's keys by name.
	/// </summary>
	public class NewsItem
	{
		public string Number { get; set; }
		public string Date { get; set; }
		public string Location { get; set; }
		public string Narrative { get; set; }
		public string Disposition { get; set; }
	}
}
