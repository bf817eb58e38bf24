/*
 * JSON shapes for a message history call and a bindable notification model. HistoryRequest sends a
 * contact email and a from_datetime string. HistoryResponse nests Data, which holds a list of
 * MessageListItem; each item has a title, body, date and name/value pairs. SaveNotification stands
 * apart and carries no JSON mapping.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Renroren.Models.PushNotifications
{
	public class HistoryRequest
	{
		[JsonProperty("contact")]
		public Contact Contact { get; set; }

		/// <summary>
		/// Sent under from_datetime as a raw string, so the caller decides its format; nothing here
		/// builds or checks it.
		/// </summary>
		[JsonProperty("from_datetime")]
		public string ExperingDate { get; set; }

	}

	public class Contact
	{
		[JsonProperty("email")]
		public string Email { get; set; }
	}

	public class HistoryResponse
	{
		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("data")]
		public Data Data { get; set; }

	}
	public class AdditionalData
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("value")]
		public string Value { get; set; }
	}

	public class MessageListItem
	{
		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("body")]
		public string Body { get; set; }

		/// <summary>
		/// This is a non-nullable DateTime, so an item without a date keeps DateTime.MinValue.
		/// ReceivedDate is nullable and can stay unset.
		/// </summary>
		[JsonProperty("date")]
		public DateTime Date { get; set; }

		/// <summary>
		/// The members from here down, apart from Additional_Data, have no JsonProperty name. They
		/// bind only by their own names, if at all.
		/// </summary>
		public DateTime? ReceivedDate { get; set; }

		public string ReadAtDate { get; set; }

		[JsonProperty("additional_data")]
		public List<AdditionalData> Additional_Data { get; set; }

		public string CategoryTitle { get; set; }

		public string InternalScreenLink { get; set; }

		public string ExternalWeblink { get; set; }

		public bool MessageReadAt { get; set; }
	}

	/// <summary>
	/// This class is named Data, so other response classes in this namespace need different names
	/// to avoid a clash.
	/// </summary>
	public class Data
	{
		[JsonProperty("messages")]
		public List<MessageListItem> Messages { get; set; }
	}

	/// <summary>
	/// Each setter goes through SetProperty, which stores the value and raises PropertyChanged only
	/// when the new value differs from the old one.
	/// </summary>
	public class SaveNotification : MvxViewModel
	{
		private string _categoryTitle;
		public string CategoryTitle
		{
			get
			{
				return _categoryTitle;
			}
			set
			{
				SetProperty(ref _categoryTitle, value);
			}
		}

		private string _ExternalWeblink;

		public string ExternalWeblink
		{
			get
			{
				return _ExternalWeblink;
			}
			set
			{
				SetProperty(ref _ExternalWeblink, value);
			}
		}


		private string _messageID;

		public string MessageID
		{
			get
			{
				return _messageID;
			}
			set
			{
				SetProperty(ref _messageID, value);
			}
		}


		private string _messageBody;

		public string MessageBody
		{
			get
			{
				return _messageBody;
			}
			set
			{
				SetProperty(ref _messageBody, value);
			}
		}

		private string _messageTitle;
		public string MessageTitle
		{
			get
			{
				return _messageTitle;
			}
			set
			{
				SetProperty(ref _messageTitle, value);
			}
		}
	}
}
