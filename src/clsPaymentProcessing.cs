/*
 * Holds the payment option enums nested inside a static class, so code refers to them as
 * clsPaymentProcessing.X or imports them with using static.
 */
namespace MiraLin
{
	/// <summary>
	/// Existing is the only member and has the value 0, so default(InvoiceFormKind) is Existing.
	/// </summary>
	public enum InvoiceFormKind
	{
		Existing
	};

	public static class clsPaymentProcessing
	{
		/// <summary>
		/// No member in these enums has an explicit value, so each list counts from zero. Here Cash
		/// is 0 and GCSale is 4, and reordering the members changes those numbers wherever they are
		/// cast to int.
		/// </summary>
		public enum InvoiceTypePayment
		{
			Cash,
			Account,
			Terms,
			WebAccount,
			GCSale
		}

		public enum PaymentMethodPayment
		{
			Cash,
			Cheque,
			CreditCard,
			BankTransfer,
			GiftCard,
			LoyaltyCard
		}

		public enum PaymentTypePayment
		{
			Invoice,
			AccPayment,
			LegalPayment,
			WebAccount,
			PeerFin,
			GCSale,
			LayBy
		}

		public enum PaymentFrom
		{
			Invoice,
			CustomerProfle,
			PeerFin,
			GCSale,
			LayBy
		}

	}
}
