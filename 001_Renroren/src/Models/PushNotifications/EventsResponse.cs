/*
 * JSON response shape: a status string plus a data object that holds a list of plain message
 * strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Renroren.Models.PushNotifications
{
    public class EventsResponse
    {
		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("data")]
		public DataEvents Data { get; set; }
	}

	public class DataEvents
	{
		[JsonProperty("messages")]
		public List<string> Messages { get; set; }
	}
}
