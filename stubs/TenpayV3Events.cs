// Stand-in for SKIT.FlurlHttpClient.Wechat.TenpayV3 (not served here): the transaction that a payment notification carries.

namespace SKIT.FlurlHttpClient.Wechat.TenpayV3.Events;

public class TransactionResource
{
    public string? AppId { get; set; }
    public string? OutTradeNumber { get; set; }
    public string? TransactionId { get; set; }
    public string? TradeType { get; set; }
    public string? TradeState { get; set; }
    public string? TradeStateDescription { get; set; }
    public string? BankType { get; set; }
    public string? Attachment { get; set; }
    public Types.Amount? Amount { get; set; }
    public Types.Payer? Payer { get; set; }
    public DateTimeOffset? SuccessTime { get; set; }

    public static class Types
    {
        /// <summary>
        /// Lacks SKIT's payer_total and payer_currency fields, so those notification values are
        /// dropped.
        /// </summary>
        public class Amount
        {
            public int Total { get; set; }
            public string? Currency { get; set; }
        }

        public class Payer
        {
            public string? OpenId { get; set; }
        }
    }
}
