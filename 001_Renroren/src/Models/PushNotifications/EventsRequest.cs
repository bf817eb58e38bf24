/*
 * JSON request body naming a subscription and a message, with a timestamp. The metadata class has
 * no members, so when set it serializes as an empty object.
 */
using System;
using Newtonsoft.Json;
namespace Renroren.Models.PushNotifications
{
	public class EventsRequest
	{
		[JsonProperty("subscription_id")]
		public string Subscription_ID { get; set; }

		[JsonProperty("message_id")]
		public string Message_ID { get; set; }

		[JsonProperty("metadata")]
		public MetadataEvents MetaData { get; set; }

		[JsonProperty("datetime")]
		public DateTime DateTime { get; set; }
	}

	public class MetadataEvents
	{

	}
}
