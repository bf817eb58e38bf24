/*
 * JSON body to end a subscription for one device. It sends an empty metadata object and a
 * timestamp, like the other push requests.
 */
using Newtonsoft.Json;
using System;

namespace Renroren.Models.PushNotifications
{
	public class UnSubscribeRequest

	{
		[JsonProperty("subscription_id")]
		public string Subscription_ID { get; set; }

		[JsonProperty("device_id")]
		public string Device_ID { get; set; }

		[JsonProperty("metadata")]
		public MetaDataUnSubscribe Metadata { get; set; }

		[JsonProperty("datetime")]
		public DateTime DateTime { get; set; }
	}

		public class MetaDataUnSubscribe {

		public MetaDataUnSubscribe() { }

		}
}
