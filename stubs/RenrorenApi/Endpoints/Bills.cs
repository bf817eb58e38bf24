// Stand-in for the retailer's REST API: bill payments (utilityPayment/...). Numbers are verified against the seeded billers,
// DSTV accounts, traffic fines and meters; a payment is initiated (PayU reference), settled at PayU (auto-approved when
// settings.paymentsAutoApprove, else through ApiState.CompletePayment or /test/payments/{reference}/complete), and the order
// confirmation is computed for it (prepaid electricity: token, units and VAT; a meter whose vend fails: refund).
// Codes as the app reads them: "Success"/"SUCCESS"; confirmation code "" while the payment waits at PayU.
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RenrorenApi.State;

namespace RenrorenApi.Endpoints
{
    public static class Bills
    {
        private const string Rest = "/rest/v2/renroren/utilityPayment/";

        private static readonly string[] PayTypes = { "CREDITCARD", "EFT_PRO", "CREDITCARD_VCO" };

        public static void Map(WebApplication app)
        {
            app.MapPost(Rest + "fetchBillPayServices", (HttpContext c, ApiState s) => Auth.ForUser(c, s, FetchServices));
            app.MapPost(Rest + "fetchServiceByType", (HttpContext c, ApiState s) => Auth.ForUser(c, s, FetchServiceByType));
            app.MapPost(Rest + "verifyUtilityDetails", (HttpContext c, ApiState s) => Auth.ForUser(c, s, Verify));
            app.MapPost(Rest + "saveUserBillerDetails", (HttpContext c, ApiState s) => Auth.ForUser(c, s, SaveBiller));
            app.MapPost(Rest + "initiatePayment", (HttpContext c, ApiState s) => Auth.ForUser(c, s, Initiate));
            app.MapPost(Rest + "utilityOrderConfirmation", (HttpContext c, ApiState s) => Auth.ForUser(c, s, Confirmation));
            app.MapPost(Rest + "userUtilityOrderHistory", (HttpContext c, ApiState s) => Auth.ForUser(c, s, History));
            app.MapPost(Rest + "utilityOrderDetails", (HttpContext c, ApiState s) => Auth.ForUser(c, s, OrderDetails));
        }

        private static object FetchServices(ApiState state, User user, JObject body)
        {
            var orders = state.Payments.Where(p => p.UserEmail == user.Email && p.Status == "Paid").ToList();
            var last = orders.OrderByDescending(p => p.Created).FirstOrDefault();

            return new
            {
                status = "SUCCESS",
                billPayServices = state.BillServices.Select(s => new { image = s.Image, summary = s.Summary, title = s.Title, type = s.Type, uid = s.Uid }),
                countTxt = orders.Count.ToString(CultureInfo.InvariantCulture),
                paymentHistoryText = "Payment history",
                lastUpdatedTxt = last == null ? string.Empty : "Last payment " + last.Created.ToString("d MMM yyyy", CultureInfo.InvariantCulture)
            };
        }

        private static object FetchServiceByType(ApiState state, User user, JObject body)
        {
            var type = body.Str("serviceType");
            var service = state.BillServices.FirstOrDefault(s => s.Type == type);
            if (service == null)
            {
                return new { code = "Failure", status = "FAILURE" };
            }

            return new
            {
                code = "Success",
                status = "SUCCESS",
                descriptionTxt = service.Description,
                image = service.Image,
                noteTxt = service.Note,
                userSavedBillerDetailsList = user.SavedBillers.Where(b => b.Type == type).Select(b => SavedBillerData(state, b))
            };
        }

        private static object SavedBillerData(ApiState state, SavedBiller biller)
        {
            return new
            {
                billerType = biller.Type,
                billerDetails = biller.Number,
                billerCustomName = biller.Name,
                easypayNumber = biller.Type == "BILLPAYMENT" || biller.Type == "TRAFFICFINES" ? biller.Number : null,
                meterNumber = biller.Type == "PREPAIDELECTRICITY" ? biller.Number : null,
                customerNumber = biller.Type == "DSTV" ? biller.Number : null,
                utilityBiller = BillerName(state, biller.Type, biller.Number)
            };
        }

        private static string BillerName(ApiState state, string type, string number)
        {
            switch (type)
            {
                case "BILLPAYMENT":
                    return state.EasyPayBillers.FirstOrDefault(b => b.Number == number)?.Name;
                case "DSTV":
                    return state.DstvAccounts.Any(a => a.CustomerNumber == number) ? "DSTV" : null;
                case "TRAFFICFINES":
                    return state.TrafficFines.FirstOrDefault(f => f.NoticeNumber == number)?.Biller;
                case "PREPAIDELECTRICITY":
                    return state.Meters.FirstOrDefault(m => m.Number == number)?.ReceiverName;
                default:
                    return null;
            }
        }

        private static string NewUiReference(ApiState state, string type, string number)
        {
            var reference = state.NextNumber("UI");
            state.Verifications.Add(new Verification { UiReference = reference, Type = type, Number = number });
            return reference;
        }

        private static object Verify(ApiState state, User user, JObject body)
        {
            var type = body.Str("dataRequest.utilityType");

            switch (type)
            {
                case "BILLPAYMENT":
                {
                    var number = body.Str("dataRequest.easypayNumber")?.Trim();
                    var biller = state.EasyPayBillers.FirstOrDefault(b => b.Number == number);
                    if (biller == null)
                    {
                        return Unverified("Invalid EasyPay number", number);
                    }

                    return new
                    {
                        code = "Success",
                        dataResponse = new
                        {
                            easypayNumber = biller.Number,
                            UIReferenceNumber = NewUiReference(state, type, biller.Number),
                            utilityBiller = biller.Name,
                            utilityBillerPayable = biller.Payable,
                            utilityResponseCode = "00",
                            utilityResponseMessage = biller.Payable ? "Successful" : "EasyPay number is not payable",
                            minAmount = biller.MinAmount
                        }
                    };
                }

                case "DSTV":
                {
                    var number = body.Str("dataRequest.customerNumber")?.Trim();
                    var account = state.DstvAccounts.FirstOrDefault(a => a.CustomerNumber == number);
                    if (account == null)
                    {
                        return Unverified("Invalid customer number", number);
                    }

                    return new
                    {
                        code = "Success",
                        dataResponse = new
                        {
                            easypayNumber = account.CustomerNumber,
                            UIReferenceNumber = NewUiReference(state, type, account.CustomerNumber),
                            utilityBiller = "DSTV",
                            utilityBillerPayable = account.Payable,
                            utilityResponseCode = "00",
                            utilityResponseMessage = account.Payable ? "Successful" : "Account is not payable",
                            customerAccountNumber = account.AccountNumber,
                            customerAccountStatus = account.Status,
                            customerInitial = account.Initial,
                            customerNumber = account.CustomerNumber,
                            customerSurname = account.Surname,
                            minAmount = account.MinAmount
                        }
                    };
                }

                case "TRAFFICFINES":
                {
                    var number = body.Str("dataRequest.noticeNumber")?.Trim();
                    var fine = state.TrafficFines.FirstOrDefault(f => f.NoticeNumber == number);
                    if (fine == null)
                    {
                        return Unverified("Notice number not found", number);
                    }

                    if (fine.Paid)
                    {
                        return Unverified("This fine has already been paid", number);
                    }

                    return new
                    {
                        code = "Success",
                        dataResponse = new
                        {
                            easypayNumber = fine.NoticeNumber,
                            UIReferenceNumber = NewUiReference(state, type, fine.NoticeNumber),
                            utilityBiller = fine.Biller,
                            utilityBillerPayable = fine.Payable,
                            utilityResponseCode = "00",
                            utilityResponseMessage = "Successful",
                            correctAmount = fine.AmountCents.ToString(CultureInfo.InvariantCulture),
                            dueDate = Http.Date(fine.DueDate),
                            lacID = fine.LacId,
                            lacReference = fine.LacReference,
                            offenceDate = Http.Date(fine.OffenceDate),
                            offenceStatus = fine.OffenceStatus,
                            offenceType = fine.OffenceType,
                            transType = fine.TransType,
                            vehicleRegistrationNumber = fine.Vehicle
                        }
                    };
                }

                case "PREPAIDELECTRICITY":
                {
                    var number = body.Str("dataRequest.meterNumber")?.Trim();
                    var meter = state.Meters.FirstOrDefault(m => m.Number == number);
                    if (meter == null)
                    {
                        return new
                        {
                            code = "Failure",
                            dataResponse = new { meterNumber = number, utilityResponseCode = "10", utilityResponseMessage = "Invalid meter number" }
                        };
                    }

                    return new
                    {
                        code = "Success",
                        dataResponse = new
                        {
                            meterNumber = meter.Number,
                            UIReferenceNumber = NewUiReference(state, type, meter.Number),
                            CosumerAddress = meter.ConsumerAddress,
                            cosumerName = meter.ConsumerName,
                            receiverID = meter.ReceiverId,
                            receiverName = meter.ReceiverName,
                            utilityBiller = meter.ReceiverName,
                            utilityBillerPayable = true,
                            utilityResponseCode = "00",
                            utilityResponseMessage = "Request successfully processed"
                        }
                    };
                }

                default:
                    return Unverified("Unknown service type", null);
            }
        }

        private static object Unverified(string message, string number)
        {
            return new
            {
                code = "Failure",
                dataResponse = new { easypayNumber = number, utilityBiller = (string)null, utilityBillerPayable = false, utilityResponseCode = "10", utilityResponseMessage = message }
            };
        }

        private static object SaveBiller(ApiState state, User user, JObject body)
        {
            var type = body.Str("dataRequest.utilityType");
            var name = body.Str("dataRequest.billerName")?.Trim();
            var number = (body.Str("dataRequest.meterNumber") ?? body.Str("dataRequest.noticeNumber")
                ?? body.Str("dataRequest.dstvNumber") ?? body.Str("dataRequest.easypayNumber"))?.Trim();

            if (string.IsNullOrEmpty(name) || BillerName(state, type, number) == null)
            {
                return new { code = "Failure" };
            }

            var saved = user.SavedBillers.FirstOrDefault(b => b.Type == type && b.Number == number);
            if (saved == null)
            {
                user.SavedBillers.Add(new SavedBiller { Type = type, Name = name, Number = number });
            }
            else
            {
                saved.Name = name;
            }

            return new { code = "Success" };
        }

        private static object Initiate(ApiState state, User user, JObject body)
        {
            var type = body.Str("dataRequest.utilityType");
            var payType = body.Str("payType");
            var reference = body.Str("dataRequest.UIReferenceNumber");
            var verification = state.Verifications.FirstOrDefault(v => v.UiReference == reference && v.Type == type);

            if (!PayTypes.Contains(payType) || verification == null
                || !Http.TryParseAmount(body.Str("tenderAmount"), out var amount) || amount <= 0)
            {
                return new { status = "Failure" };
            }

            var number = verification.Number;
            var payable = true;
            var minimum = 0m;
            switch (type)
            {
                case "BILLPAYMENT":
                    var biller = state.EasyPayBillers.First(b => b.Number == number);
                    payable = biller.Payable;
                    Http.TryParseAmount(biller.MinAmount, out minimum);
                    break;
                case "DSTV":
                    var account = state.DstvAccounts.First(a => a.CustomerNumber == number);
                    payable = account.Payable;
                    Http.TryParseAmount(account.MinAmount, out minimum);
                    break;
                case "TRAFFICFINES":
                    var fine = state.TrafficFines.First(f => f.NoticeNumber == number);
                    payable = fine.Payable && !fine.Paid && amount == fine.AmountCents / 100m;
                    break;
            }

            if (!payable || amount < minimum)
            {
                return new { status = "Failure" };
            }

            var payment = new Payment
            {
                Guid = ApiState.NewGuid(),
                PayuReference = state.NextNumber("PU"),
                UserEmail = user.Email,
                Type = type,
                BillerName = body.Str("dataRequest.billerName") ?? BillerName(state, type, number),
                Number = number,
                UiReference = reference,
                Amount = amount,
                PayType = payType
            };
            state.Payments.Add(payment);

            return new { status = "Success", guid = payment.Guid, payuReference = payment.PayuReference, payuURL = state.Settings.PayuUrl };
        }

        /// <summary>
        /// The payment is settled at PayU: approved payments become orders (prepaid electricity is vended, or refunded
        /// when the utility refuses); declined ones stay unpaid. Call under the state lock.
        /// </summary>
        public static void Settle(ApiState state, Payment payment, bool approved)
        {
            if (!approved)
            {
                payment.Status = "Declined";
                return;
            }

            payment.TransId = state.NextNumber("TX");

            if (payment.Type == "PREPAIDELECTRICITY")
            {
                var meter = state.Meters.First(m => m.Number == payment.Number);
                if (meter.VendFails)
                {
                    payment.Status = "Refunded";
                    return;
                }

                var units = Math.Round(payment.Amount / meter.Tariff, 1);
                var vat = Math.Round(payment.Amount * 15m / 115m, 2);
                var digits = Digits(payment.Guid + meter.Number + payment.Amount.ToString(CultureInfo.InvariantCulture), 20);

                payment.Prepaid = new PrepaidToken
                {
                    Token = string.Join(" ", Enumerable.Range(0, 5).Select(i => digits.Substring(i * 4, 4))),
                    Units = units.ToString("0.0", CultureInfo.InvariantCulture),
                    Vat = Http.Money(vat),
                    Tariff = meter.Tariff.ToString("0.00", CultureInfo.InvariantCulture),
                    Auth = Digits(payment.PayuReference, 6),
                    Sequence = state.NextInt().ToString(CultureInfo.InvariantCulture)
                };
            }

            if (payment.Type == "TRAFFICFINES")
            {
                state.TrafficFines.First(f => f.NoticeNumber == payment.Number).Paid = true;
            }

            payment.Status = "Paid";
            payment.OrderCode = state.NextNumber("RO");
        }

        private static string Digits(string seed, int count)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(seed));
            var text = new StringBuilder();
            foreach (var b in hash)
            {
                text.Append((b % 10).ToString(CultureInfo.InvariantCulture));
            }

            return text.ToString().Substring(0, count);
        }

        private static object Confirmation(ApiState state, User user, JObject body)
        {
            var payment = state.Payments.FirstOrDefault(p => p.Guid == body.Str("guId") && p.UserEmail == user.Email);
            if (payment == null)
            {
                return new { code = "Failure", responseMessage = "Unknown payment" };
            }

            if (payment.Status == "Pending" && state.Settings.PaymentsAutoApprove)
            {
                Settle(state, payment, true);
            }

            return Order(state, payment);
        }

        private static object Order(ApiState state, Payment payment)
        {
            switch (payment.Status)
            {
                case "Pending":
                    return new { code = string.Empty, payuReference = payment.PayuReference };

                case "Declined":
                    return new { code = "Failure", payuReference = payment.PayuReference, responseCode = "D01", responseMessage = "The payment was declined." };

                case "Refunded":
                    return new
                    {
                        code = "Failure",
                        payuReference = payment.PayuReference,
                        refundStatus = "Successful",
                        responseCode = "V05",
                        responseMessage = "The electricity token could not be issued. Your payment has been refunded.",
                        orderData = OrderData(payment)
                    };
            }

            var meter = payment.Type == "PREPAIDELECTRICITY" ? state.Meters.First(m => m.Number == payment.Number) : null;

            return new
            {
                code = "Success",
                payuReference = payment.PayuReference,
                responseCode = "00",
                responseMessage = "Successful",
                orderData = OrderData(payment),
                dataResponse = new
                {
                    easypayNumber = payment.Number,
                    transID = payment.TransId,
                    utilityResponseMessage = "Successful",
                    requestDate = Http.Date(payment.Created),
                    requestTime = payment.Created.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                    prepaidElectricityData = meter == null || payment.Prepaid == null ? null : new
                    {
                        auth = payment.Prepaid.Auth,
                        capture = "Y",
                        keyRevisionCode = meter.KeyRevisionCode,
                        meter = meter.Number,
                        receiver = meter.ReceiverName,
                        receiverAddress = meter.ConsumerAddress,
                        saleKWH = payment.Prepaid.Units,
                        saleTariff = payment.Prepaid.Tariff,
                        saleToken = payment.Prepaid.Token,
                        supplierGroupCode = meter.SupplierGroupCode,
                        summaryMessage = $"{payment.Prepaid.Units} kWh for {Http.Rand(payment.Amount)}",
                        token = payment.Prepaid.Token,
                        tokenTechnology = "02",
                        transactionSequenceNumber = payment.Prepaid.Sequence,
                        units = payment.Prepaid.Units,
                        rcvrMessage = "Thank you for your purchase",
                        tariffIndex = meter.TariffIndex,
                        vat = payment.Prepaid.Vat,
                        slipName = "Prepaid Electricity"
                    }
                }
            };
        }

        private static object OrderData(Payment payment)
        {
            return new
            {
                renrorenOrderCode = payment.OrderCode,
                renrorenUtilityOrderType = payment.Type,
                totalAmount = Http.Money(payment.Amount),
                utilityBillerName = payment.BillerName,
                orderDate = payment.Created.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
            };
        }

        private static object History(ApiState state, User user, JObject body)
        {
            return new
            {
                code = "Success",
                orderDataList = state.Payments
                    .Where(p => p.UserEmail == user.Email && p.Status == "Paid")
                    .OrderByDescending(p => p.Created)
                    .Select(OrderData)
            };
        }

        private static object OrderDetails(ApiState state, User user, JObject body)
        {
            var payment = state.Payments.FirstOrDefault(p => p.OrderCode != null && p.OrderCode == body.Str("renrorenOrderCode") && p.UserEmail == user.Email);
            return payment == null ? new { code = "Failure", responseMessage = "Unknown order" } : Order(state, payment);
        }
    }
}
