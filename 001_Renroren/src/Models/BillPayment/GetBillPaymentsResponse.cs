/*
 * Response shapes for the bill payment calls, each filled by Newtonsoft from the service JSON
 * through its JsonProperty keys. GetServiceByTypeResponse and VerifyUtilityDetailsResponse both
 * reuse VerifyResponseData, so one wide type serves both replies. UtilityOrderDetailsResponse
 * nests DataResponse, which in turn nests PrepaidElectricityData, giving a three-level tree.
 * Amounts, dates and codes all arrive as strings and are not parsed. When a key is missing from
 * the JSON, the property stays null, or false for the one JSON-mapped bool.
 */
using System.Collections.ObjectModel;

namespace Renroren.Models.BillPayment
{
    /// <summary>
    /// Top of the bill payment home reply: the list of services, display texts for the history
    /// count, history heading and last update, and a status string.
    /// </summary>
    public class GetBillPaymentsResponse
    {
        /// <summary>
        /// Null if the key is missing; otherwise Newtonsoft builds an ObservableCollection, so a
        /// bound list sees later adds and removes.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("billPayServices")]
        public ObservableCollection<BillPaymentItem> BillPayServices { get; set; }

        [Newtonsoft.Json.JsonProperty("countTxt")]
        public string HistoryCount { get; set; }

        [Newtonsoft.Json.JsonProperty("paymentHistoryText")]
        public string PaymentHistory { get; set; }

        [Newtonsoft.Json.JsonProperty("lastUpdatedTxt")]
        public string LastUpdate { get; set; }

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }
    }

    /// <summary>
    /// One service entry; the first five properties come from JSON and the last two are held only
    /// on the client.
    /// </summary>
    public class BillPaymentItem
    {
        [Newtonsoft.Json.JsonProperty("image")]
        public string ImageUrl { get; set; }

        [Newtonsoft.Json.JsonProperty("summary")]
        public string Summary { get; set; }

        [Newtonsoft.Json.JsonProperty("title")]
        public string Title { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public string Type { get; set; }

        [Newtonsoft.Json.JsonProperty("uid")]
        public string Uid { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of both reading and writing, so it starts null on each
        /// deserialised item and holds only what the client stores.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string BillPaymentImageBarcode { get; set; }

        /// <summary>
        /// Also JsonIgnore, so it is false on every freshly deserialised item; any code that checks
        /// it before downloading will download again after the list is reloaded.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsBillPaymentImageDownloaded { get; set; }
    }

    /// <summary>
    /// Reply for one service type: code and status strings, description and note texts, an image
    /// link and the user's saved billers.
    /// </summary>
    public class GetServiceByTypeResponse
    {
        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty("descriptionTxt")]
        public string DescriptionTxt { get; set; }

        [Newtonsoft.Json.JsonProperty("image")]
        public string ImageUrl { get; set; }

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        [Newtonsoft.Json.JsonProperty("noteTxt")]
        public string NoteTxt { get; set; }

        /// <summary>
        /// Saved billers reuse VerifyResponseData, so each entry has the same fields a verification
        /// returns; null when the key is absent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userSavedBillerDetailsList")]
        public ObservableCollection<VerifyResponseData> UserSavedBillerDetailsList { get; set; }
    }

    /// <summary>
    /// Verification reply: a code plus one VerifyResponseData under dataResponse.
    /// </summary>
    public class VerifyUtilityDetailsResponse
    {
        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty("dataResponse")]
        public VerifyResponseData DataResponse { get; set; }
    }

    /// <summary>
    /// Carries meter, offence, vehicle, customer account and biller fields side by side in one
    /// type, so a reply fills only the keys it contains and the rest stay null.
    /// </summary>
    public class VerifyResponseData
    {
        [Newtonsoft.Json.JsonProperty("easypayNumber")]
        public string EasypayNumber { get; set; }

        /// <summary>
        /// This key and receiverID line up with the same keys in PaymentDataRequest, so a caller
        /// can copy them straight into a payment request.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("UIReferenceNumber")]
        public string UIReferenceNumber { get; set; }

        /// <summary>
        /// Keys are matched exactly as spelled here, including the capital C on this one and the
        /// lower-case c on cosumerName.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("CosumerAddress")]
        public string CosumerAddress { get; set; }

        [Newtonsoft.Json.JsonProperty("cosumerName")]
        public string CosumerName { get; set; }

        [Newtonsoft.Json.JsonProperty("meterNumber")]
        public string MeterNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("receiverID")]
        public string ReceiverID { get; set; }

        [Newtonsoft.Json.JsonProperty("receiverName")]
        public string ReceiverName { get; set; }

        [Newtonsoft.Json.JsonProperty("utilityBiller")]
        public string UtilityBiller { get; set; }

        [Newtonsoft.Json.JsonProperty("utilityResponseCode")]
        public string UtilityResponseCode { get; set; }

        [Newtonsoft.Json.JsonProperty("utilityResponseMessage")]
        public string UtilityResponseMessage { get; set; }

        /// <summary>
        /// Amount strings such as this one and MinAmount are not parsed here, so the caller must
        /// parse them before comparing them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("correctAmount")]
        public string CorrectAmount { get; set; }

        /// <summary>
        /// Dates are raw strings in whatever format the service sends.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dueDate")]
        public string DueDate { get; set; }

        [Newtonsoft.Json.JsonProperty("lacID")]
        public string LacID { get; set; }

        [Newtonsoft.Json.JsonProperty("lacReference")]
        public string LacReference { get; set; }

        [Newtonsoft.Json.JsonProperty("offenceDate")]
        public string OffenceDate { get; set; }

        [Newtonsoft.Json.JsonProperty("offenceStatus")]
        public string OffenceStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("offenceType")]
        public string OffenceType { get; set; }

        [Newtonsoft.Json.JsonProperty("transType")]
        public string TransType { get; set; }

        /// <summary>
        /// The only JSON-mapped bool in this type: a missing key leaves it false, and an explicit
        /// JSON null makes deserialisation throw.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("utilityBillerPayable")]
        public bool UtilityBillerPayable { get; set; }

        [Newtonsoft.Json.JsonProperty("vehicleRegistrationNumber")]
        public string VehicleRegistrationNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("billerType")]
        public string BillerType { get; set; }

        [Newtonsoft.Json.JsonProperty("billerDetails")]
        public string BillerDetails { get; set; }

        [Newtonsoft.Json.JsonProperty("billerCustomName")]
        public string BillerCustomName { get; set; }

        [Newtonsoft.Json.JsonProperty("customerAccountNumber")]
        public string CustomerAccountNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("customerAccountStatus")]
        public string CustomerAccountStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("customerInitial")]
        public string CustomerInitial { get; set; }

        [Newtonsoft.Json.JsonProperty("customerNumber")]
        public string CustomerNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("customerSurname")]
        public string CustomerSurname { get; set; }

        [Newtonsoft.Json.JsonProperty("minAmount")]
        public string MinAmount { get; set; }
    }

    /// <summary>
    /// Save reply carrying nothing but a code string.
    /// </summary>
    public class SaveBillDetailsResponse
    {

        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }
    }

    /// <summary>
    /// History reply: a code and the list of past orders.
    /// </summary>
    public class GetHistoryResponse
    {
        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty("orderDataList")]
        public ObservableCollection<OrderDataList> OrderDataList { get; set; }
    }

    /// <summary>
    /// One history row; the property names differ from the keys, with orderDate filling BillDate
    /// and utilityBillerName filling BillName.
    /// </summary>
    public class OrderDataList
    {
        [Newtonsoft.Json.JsonProperty("renrorenOrderCode")]
        public string RenrorenOrderCode { get; set; }

        [Newtonsoft.Json.JsonProperty("renrorenUtilityOrderType")]
        public string RenrorenUtilityOrderType { get; set; }

        [Newtonsoft.Json.JsonProperty("totalAmount")]
        public string TotalAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("orderDate")]
        public string BillDate { get; set; }

        [Newtonsoft.Json.JsonProperty("utilityBillerName")]
        public string BillName { get; set; }
    }

    /// <summary>
    /// Order details reply: the order summary under orderData, the utility result under
    /// dataResponse, and the payment reference, refund status, response code and response message
    /// as strings.
    /// </summary>
    public class UtilityOrderDetailsResponse
    {
        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty("dataResponse")]
        public DataResponse DataResponse { get; set; }

        [Newtonsoft.Json.JsonProperty("orderData")]
        public OrderData OrderData { get; set; }

        [Newtonsoft.Json.JsonProperty("payuReference")]
        public string PayuReference { get; set; }

        [Newtonsoft.Json.JsonProperty("refundStatus")]
        public string RefundStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("responseCode")]
        public string ResponseCode { get; set; }

        [Newtonsoft.Json.JsonProperty("responseMessage")]
        public string ResponseMessage { get; set; }
    }

    /// <summary>
    /// Utility result: easypay number, transaction id, response message, request date and time as
    /// separate strings, and prepaid electricity details nested under prepaidElectricityData.
    /// </summary>
    public class DataResponse
    {
        [Newtonsoft.Json.JsonProperty("easypayNumber")]
        public string EasypayNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("transID")]
        public string TransID { get; set; }

        [Newtonsoft.Json.JsonProperty("utilityResponseMessage")]
        public string UtilityResponseMessage { get; set; }

        /// <summary>
        /// Null when the reply has no prepaidElectricityData key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("prepaidElectricityData")]
        public PrepaidElectricityData PrepaidElectricityData { get; set; }

        [Newtonsoft.Json.JsonProperty("requestDate")]
        public string RequestDate { get; set; }

        [Newtonsoft.Json.JsonProperty("requestTime")]
        public string RequestTime { get; set; }
    }

    /// <summary>
    /// Uses the same order keys as OrderDataList, but here the property names stay close to the
    /// keys.
    /// </summary>
    public class OrderData
    {
        [Newtonsoft.Json.JsonProperty("renrorenOrderCode")]
        public string RenrorenOrderCode { get; set; }

        [Newtonsoft.Json.JsonProperty("renrorenUtilityOrderType")]
        public string RenrorenUtilityOrderType { get; set; }

        [Newtonsoft.Json.JsonProperty("totalAmount")]
        public string TotalAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("utilityBillerName")]
        public string UtilityBillerName { get; set; }

        [Newtonsoft.Json.JsonProperty("orderDate")]
        public string OrderDate { get; set; }
    }

    /// <summary>
    /// Flat set of prepaid electricity values, all strings: four groups (fbe, kc, overRec, sale)
    /// each have a token, KWH and tariff, and meter, receiver and tariff details sit beside them.
    /// </summary>
    public class PrepaidElectricityData
    {
        [Newtonsoft.Json.JsonProperty("auth")]
        public string Auth { get; set; }

        [Newtonsoft.Json.JsonProperty("capture")]
        public string Capture { get; set; }

        [Newtonsoft.Json.JsonProperty("fbeTariff")]
        public string FbeTariff { get; set; }

        [Newtonsoft.Json.JsonProperty("fbeToken")]
        public string FbeToken { get; set; }

        [Newtonsoft.Json.JsonProperty("fbeKWH")]
        public string FbeKWH { get; set; }

        [Newtonsoft.Json.JsonProperty("kcTariff")]
        public string KcTariff { get; set; }

        [Newtonsoft.Json.JsonProperty("kcKWH")]
        public string KcKWH { get; set; }

        [Newtonsoft.Json.JsonProperty("kcToken")]
        public string KcToken { get; set; }

        [Newtonsoft.Json.JsonProperty("keyRevisionCode")]
        public string KeyRevisionCode { get; set; }

        [Newtonsoft.Json.JsonProperty("meter")]
        public string Meter { get; set; }

        [Newtonsoft.Json.JsonProperty("overRecTariff")]
        public string OverRecTariff { get; set; }

        [Newtonsoft.Json.JsonProperty("overRecKWH")]
        public string OverRecKWH { get; set; }

        [Newtonsoft.Json.JsonProperty("overRecToken")]
        public string OverRecToken { get; set; }

        [Newtonsoft.Json.JsonProperty("receiver")]
        public string Receiver { get; set; }

        [Newtonsoft.Json.JsonProperty("receiverAddress")]
        public string ReceiverAddress { get; set; }

        [Newtonsoft.Json.JsonProperty("saleKWH")]
        public string SaleKWH { get; set; }

        [Newtonsoft.Json.JsonProperty("saleTariff")]
        public string SaleTariff { get; set; }

        [Newtonsoft.Json.JsonProperty("saleToken")]
        public string SaleToken { get; set; }

        [Newtonsoft.Json.JsonProperty("supplierGroupCode")]
        public string SupplierGroupCode { get; set; }

        [Newtonsoft.Json.JsonProperty("summaryMessage")]
        public string SummaryMessage { get; set; }

        /// <summary>
        /// A standalone token alongside the grouped ones; units and vat sit next to it, also as
        /// text.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("token")]
        public string Token { get; set; }

        [Newtonsoft.Json.JsonProperty("tokenTechnology")]
        public string TokenTechnology { get; set; }

        [Newtonsoft.Json.JsonProperty("transactionSequenceNumber")]
        public string TransactionSequenceNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("units")]
        public string Units { get; set; }

        [Newtonsoft.Json.JsonProperty("rcvrMessage")]
        public string RcvrMessage { get; set; }

        [Newtonsoft.Json.JsonProperty("tariffIndex")]
        public string TariffIndex { get; set; }

        [Newtonsoft.Json.JsonProperty("vat")]
        public string Vat { get; set; }

        /// <summary>
        /// The pwrLmt pair has a token and a KWH value but no tariff, unlike the four groups above.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("pwrLmtToken")]
        public string PwrLmtToken { get; set; }

        [Newtonsoft.Json.JsonProperty("pwrLmtKWH")]
        public string PwrLmtKWH { get; set; }

        [Newtonsoft.Json.JsonProperty("slipName")]
        public string SlipName { get; set; }
    }

    /// <summary>
    /// Payment start reply: a guid, a payment reference, a URL and a status, all strings.
    /// </summary>
    public class InitiatePaymentResponse
    {
        [Newtonsoft.Json.JsonProperty("guid")]
        public string Guid { get; set; }

        [Newtonsoft.Json.JsonProperty("payuReference")]
        public string PayuReference { get; set; }

        /// <summary>
        /// The URL comes back as plain text; nothing in this type checks or opens it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("payuURL")]
        public string PayuURL { get; set; }

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }
    }
}
