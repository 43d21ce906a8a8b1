/*
 * Defines what a payment dialog exposes, so callers can hand it an invoice's lines, number,
 * customer and amounts, say how the payment is classified, show it modally and read its state
 * back. The using static directive brings clsPaymentProcessing's nested enums into scope, which is
 * why InvoiceTypePayment, PaymentTypePayment and PaymentFrom appear without qualification below.
 * Every member is read-write, so values set before ShowDialog can be read again after it returns.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using MelvinixDataLib;
using static MiraLin.clsPaymentProcessing;

namespace MiraLin
{
    public interface IPaymentForm
    {
        List<InvoiceLine> IL
        {
            get;
            set;
        }

        string InvoiceNumber
        {
            get;
            set;
        }

        bool IsCreditExchange
        {
            get;
            set;
        }

        string CreditExchangeInvoicePaymentMethod
        {
            get;
            set;
        }

        string CreditExchangeInvoiceNumber
        {
            get;
            set;
        }

        string CreditExchangeNumber
        {
            get;
            set;
        }

        InvoiceTypePayment InvoicePaymentType
        {
            get;
            set;
        }

        bool FinSettlementPayment
        {
            get;
            set;
        }

        bool LayByPayment
        {
            get;
            set;
        }

        string CustomerNumber
        {
            get;
            set;
        }

        string rstReceiptNumber
        {
            get;
            set;
        }

        bool fPaid
        {
            get;
            set;
        }

        /// <summary>
        /// FinSettlementAmount and LayByAmount are float while dAmountDue is double, so assigning
        /// the double to either one needs an explicit cast.
        /// </summary>
        float FinSettlementAmount
        {
            get;
            set;
        }

        float LayByAmount
        {
            get;
            set;
        }

        double dAmountDue
        {
            get;
            set;
        }

        PaymentTypePayment PType
        {
            get;
            set;
        }

        PaymentFrom PaymentFrom
        {
            get;
            set;
        }

        int LoanApplicationID
        {
            get;
            set;
        }
        int LayByID
        {
            get;
            set;
        }
        DialogResult ShowDialog();
    }
}
