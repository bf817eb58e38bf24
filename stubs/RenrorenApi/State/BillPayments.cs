// Stand-in for the retailer's REST API: bill-pay services, the billers and accounts they verify against, and payments.
using System;
using System.Collections.Generic;

namespace RenrorenApi.State
{
    /// <summary>
    /// Plain settable records for bill-pay services, EasyPay billers, DSTV accounts, traffic fines,
    /// prepaid meters, payments with their prepaid tokens, and verifications. A new Payment starts
    /// with Status "Pending" and Created set to now. Its write-only DaysAgo moves Created back that
    /// many days from now and keeps the time of day. TrafficFine's DueInDays and OffenceDaysAgo set
    /// dates relative to today.
    /// </summary>
    public class BillService
    {
        public string Uid { get; set; }

        /// <summary>BILLPAYMENT, PREPAIDELECTRICITY, TRAFFICFINES or DSTV.</summary>
        public string Type { get; set; }

        public string Title { get; set; }

        public string Summary { get; set; }

        public string Image { get; set; }

        public string Description { get; set; }

        public string Note { get; set; }
    }

    public class EasyPayBiller
    {
        public string Number { get; set; }

        public string Name { get; set; }

        public bool Payable { get; set; }

        public string MinAmount { get; set; }
    }

    public class DstvAccount
    {
        public string CustomerNumber { get; set; }

        public string AccountNumber { get; set; }

        public string Initial { get; set; }

        public string Surname { get; set; }

        public string Status { get; set; }

        public bool Payable { get; set; }

        public string MinAmount { get; set; }
    }

    public class TrafficFine
    {
        public string NoticeNumber { get; set; }

        public string Biller { get; set; }

        public int AmountCents { get; set; }

        public DateTime DueDate { get; set; }

        public int DueInDays { set => DueDate = DateTime.Today.AddDays(value); }

        public string LacId { get; set; }

        public string LacReference { get; set; }

        public DateTime OffenceDate { get; set; }

        public int OffenceDaysAgo { set => OffenceDate = DateTime.Today.AddDays(-value); }

        public string OffenceStatus { get; set; }

        public string OffenceType { get; set; }

        public string TransType { get; set; }

        public string Vehicle { get; set; }

        public bool Payable { get; set; }

        public bool Paid { get; set; }
    }

    public class Meter
    {
        public string Number { get; set; }

        public string ConsumerName { get; set; }

        public string ConsumerAddress { get; set; }

        public string ReceiverName { get; set; }

        public string ReceiverId { get; set; }

        /// <summary>Rand per kWh, VAT included.</summary>
        public decimal Tariff { get; set; }

        public string SupplierGroupCode { get; set; }

        public string KeyRevisionCode { get; set; }

        public string TariffIndex { get; set; }

        /// <summary>The utility refuses to vend for this meter: payments are refunded.</summary>
        public bool VendFails { get; set; }
    }

    /// <summary>
    /// A bill payment: initiated (Pending), then at PayU Paid, Declined or, when the vend fails, Refunded.
    /// </summary>
    public class Payment
    {
        public string Guid { get; set; }

        public string PayuReference { get; set; }

        public string UserEmail { get; set; }

        public string Type { get; set; }

        public string BillerName { get; set; }

        public string Number { get; set; }

        public string UiReference { get; set; }

        public decimal Amount { get; set; }

        public string PayType { get; set; }

        /// <summary>Pending, Paid, Declined or Refunded.</summary>
        public string Status { get; set; } = "Pending";

        public DateTime Created { get; set; } = DateTime.Now;

        public int DaysAgo { set => Created = DateTime.Now.AddDays(-value); }

        public string OrderCode { get; set; }

        public string TransId { get; set; }

        public PrepaidToken Prepaid { get; set; }
    }

    public class PrepaidToken
    {
        public string Token { get; set; }

        public string Units { get; set; }

        public string Vat { get; set; }

        public string Tariff { get; set; }

        public string Auth { get; set; }

        public string Sequence { get; set; }
    }

    public class Verification
    {
        public string UiReference { get; set; }

        public string Type { get; set; }

        public string Number { get; set; }
    }
}
