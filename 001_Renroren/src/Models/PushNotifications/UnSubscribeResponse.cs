/*
 * JSON response shape: a status string and DataUnSub, which holds the returned message strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Renroren.Models.PushNotifications
{
    public class UnSubscribeResponse
    {
		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("data")]
		public DataUnSub Data { get; set; }
	}

	public class DataUnSub
	{
		[JsonProperty("messages")]
		public List<string> Messages { get; set; }
	}
}
