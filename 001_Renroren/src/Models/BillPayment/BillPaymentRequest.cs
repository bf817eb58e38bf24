/*
 * Request bodies for the bill payment service calls, each a plain property bag whose JsonProperty
 * keys fix the names on the wire. Several classes wrap a nested data object under the dataRequest
 * key, so their JSON is two levels deep. Amounts travel as strings, so no rounding or number
 * formatting happens in these types.
 */
namespace Renroren.Models.BillPayment
{
    /// <summary>
    /// Only the email is sent, under the key email, while GetOrderRequest uses userEmail, so the
    /// two bodies are not interchangeable.
    /// </summary>
    public class GetBillPaymentsRequest
    {
        [Newtonsoft.Json.JsonProperty("email")]
        public string EmailAddress { get; set; }
    }

    public class GetOrderRequest
    {
        [Newtonsoft.Json.JsonProperty("userEmail")]
        public string UserEmail { get; set; }
    }

    /// <summary>
    /// Carries the service type and uid along with the user's email, name and amount to pay; with
    /// Newtonsoft's default settings, unset properties are written as null.
    /// </summary>
    public class GetServiceRequest
    {
        [Newtonsoft.Json.JsonProperty("email")]
        public string Email { get; set; }

        [Newtonsoft.Json.JsonProperty("serviceType")]
        public string ServiceType { get; set; }

        [Newtonsoft.Json.JsonProperty("uid")]
        public string Uid { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Amount kept as text, so the service receives exactly the string the caller formatted.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("amountToPay")]
        public string AmountToPay { get; set; }
    }

    /// <summary>
    /// Wraps VerifyRequestData under dataRequest; if DataRequest is left null, dataRequest goes out
    /// as null.
    /// </summary>
    public class VerifyUtilityDetailsRequest
    {
        [Newtonsoft.Json.JsonProperty("dataRequest")]
        public VerifyRequestData DataRequest { get; set; }
    }

    /// <summary>
    /// Holds every identifier a verification might need; the caller fills the ones it has and the
    /// rest go out as null.
    /// </summary>
    public class VerifyRequestData
    {
        [Newtonsoft.Json.JsonProperty("utilityType")]
        public string UtilityType { get; set; }

        [Newtonsoft.Json.JsonProperty("easypayNumber")]
        public string EasypayNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("meterNumber")]
        public string MeterNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("customerNumber")]
        public string CustomerNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("noticeNumber")]
        public string NoticeNumber { get; set; }
    }

    /// <summary>
    /// The user's email sits at the top level and the biller details are nested under dataRequest,
    /// the same key VerifyUtilityDetailsRequest uses.
    /// </summary>
    public class SaveBillRequest
    {
        [Newtonsoft.Json.JsonProperty("userEmail")]
        public string UserEmail { get; set; }

        [Newtonsoft.Json.JsonProperty("dataRequest")]
        public SaveBillerData SaveDataRequest { get; set; }
    }

    public class SaveBillerData
    {
        [Newtonsoft.Json.JsonProperty("utilityType")]
        public string UtilityType { get; set; }

        [Newtonsoft.Json.JsonProperty("billerName")]
        public string BillerName { get; set; }

        [Newtonsoft.Json.JsonProperty("meterNumber")]
        public string MeterNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("noticeNumber")]
        public string NoticeNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("easypayNumber")]
        public string EasypayNumber { get; set; }

        /// <summary>
        /// Same property name as in VerifyRequestData and PaymentDataRequest, but written under a
        /// different JSON key, so copying the value across keeps it while the name on the wire
        /// changes.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dstvNumber")]
        public string CustomerNumber { get; set; }
    }

    public class UtilityOrderDetailsRequest
    {
        [Newtonsoft.Json.JsonProperty("renrorenOrderCode")]
        public string RenrorenOrderCode { get; set; }

        [Newtonsoft.Json.JsonProperty("userEmail")]
        public string UserEmail { get; set; }
    }

    /// <summary>
    /// Pairs a guId string with the user's email, both sent as plain strings.
    /// </summary>
    public class UtilityOrderConfirmationRequest
    {
        [Newtonsoft.Json.JsonProperty("guId")]
        public string GuId { get; set; }

        [Newtonsoft.Json.JsonProperty("userEmail")]
        public string UserEmail { get; set; }
    }

    /// <summary>
    /// The user's email goes under the key email here, while CustomerEmailId goes under
    /// customerEmailid, so the two addresses are set separately.
    /// </summary>
    public class InitiatePaymentRequest
    {
        [Newtonsoft.Json.JsonProperty("email")]
        public string UserEmail { get; set; }

        [Newtonsoft.Json.JsonProperty("payType")]
        public string PayType { get; set; }

        [Newtonsoft.Json.JsonProperty("dataRequest")]
        public PaymentDataRequest DataRequest { get; set; }

        /// <summary>
        /// Tender amount as a string, left unparsed on the client side.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("tenderAmount")]
        public string TenderAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("customerEmailid")]
        public string CustomerEmailId { get; set; }

        [Newtonsoft.Json.JsonProperty("customerFirstName")]
        public string CustomerFirstName { get; set; }

        [Newtonsoft.Json.JsonProperty("customerLastName")]
        public string CustomerLastName { get; set; }
    }

    /// <summary>
    /// Biller details for the payment; UIReferenceNumber, receiverID and the other shared keys
    /// match those in VerifyResponseData, so a caller can copy a verified result across.
    /// </summary>
    public class PaymentDataRequest
    {
        [Newtonsoft.Json.JsonProperty("easypayNumber")]
        public string EasypayNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("billerName")]
        public string BillerName { get; set; }

        [Newtonsoft.Json.JsonProperty("noticeNumber")]
        public string NoticeNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("utilityType")]
        public string UtilityType { get; set; }

        /// <summary>
        /// The key keeps its upper-case prefix exactly, matching the key VerifyResponseData reads.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("UIReferenceNumber")]
        public string UIReferenceNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("meterNumber")]
        public string MeterNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("receiverID")]
        public string ReceiverID { get; set; }

        [Newtonsoft.Json.JsonProperty("customerNumber")]
        public string CustomerNumber { get; set; }
    }
}
