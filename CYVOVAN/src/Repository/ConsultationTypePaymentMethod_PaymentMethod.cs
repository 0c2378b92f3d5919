namespace Repository
{
    /// <summary>
    /// ConsultationTypePaymentMethod.PaymentMethod values; constants of its byte type so they compare
    /// with it directly.
    /// </summary>
    public static class ConsultationTypePaymentMethod_PaymentMethod
    {
        public const byte NoPayment = 0;
        public const byte CreditCard = 1;
        public const byte ClientVoucher = 2;
    }
}
