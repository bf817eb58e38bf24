/*
 * JSON shapes for a push subscription call. SubscribeRequest carries a project id, a timestamp and
 * empty metadata, plus three nested groups: contact email and token, platform type and version,
 * and device id, maker, model and type. SubscribeResponse returns a status, then DataInfo with
 * message strings and the SubscriptionInfo ids, status and token hash.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Renroren.Models.PushNotifications
{
	public class SubscribeRequest
	{
		[JsonProperty("push_project_uuid")]
		public string Push_Project_Uuid { get; set; }

		[JsonProperty("contact")]
		public ContactsInfo Contact { get; set; }

		[JsonProperty("platform")]
		public PlatformInfo Platform { get; set; }

		[JsonProperty("device")]
		public DeviceInfo Device { get; set; }

		[JsonProperty("metadata")]
		public MetaDataSubscribe Metadata { get; set; }

		[JsonProperty("datetime")]
		public DateTime DateTime { get; set; }

		/// <summary>
		/// The nested classes are reached from outside as SubscribeRequest.ContactsInfo and so on,
		/// which keeps their short names out of the namespace.
		/// </summary>
		public class ContactsInfo
		{
			[JsonProperty("email")]
			public string Email { get; set; }

			[JsonProperty("push_token")]
			public string Push_Token { get; set; }

		}

		public class PlatformInfo
		{
			[JsonProperty("type")]
			public string Type { get; set; }

			[JsonProperty("version")]
			public string Version { get; set; }

		}

		public class DeviceInfo
		{
			[JsonProperty("id")]
			public string ID { get; set; }

			[JsonProperty("manufacturer")]
			public string Manufacturer { get; set; }

			[JsonProperty("model")]
			public string Model { get; set; }

			[JsonProperty("type")]
			public string Type { get; set; }
		}

		/// <summary>
		/// Has no members, so a set instance serializes as {} and a null one as null.
		/// </summary>
		public class MetaDataSubscribe { }
	}

	public class SubscribeResponse
	{
		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("data")]
		public DataInfo Data { get; set; }
	}

	/// <summary>
	/// This class lives at namespace level, so it can't be renamed to Data, which HistoryModel
	/// already declares there.
	/// </summary>
	public class DataInfo
	{
		[JsonProperty("messages")]
		public List<string> Messages { get; set; }

		[JsonProperty("subscription")]
		public SubscriptionInfo Subscription { get; set; }


	}

	/// <summary>
	/// All fields arrive as strings under pns_-prefixed keys, and none is parsed or checked here.
	/// </summary>
	public class SubscriptionInfo
	{
		[JsonProperty("pns_id")]
		public string PNS_ID { get; set; }

		[JsonProperty("pns_list_id")]
		public string PNS_List_ID { get; set; }

		[JsonProperty("pns_customer_id")]
		public string PNS_Customer_ID { get; set; }

		[JsonProperty("pns_contact_id")]
		public string PNS_Contact_ID { get; set; }

		[JsonProperty("pns_device_id")]
		public string PNS_Device_ID { get; set; }

		[JsonProperty("pns_status")]
		public string PNS_Status { get; set; }

		[JsonProperty("pns_token_hash")]
		public string PNS_Token_Hash { get; set; }

	}
}
