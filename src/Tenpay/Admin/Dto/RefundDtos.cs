/*
 * Inputs of the admin refund and refund-query calls. The example leaves TransactionId and
 * NotifyUrl null and sends Total and Refund as whole numbers.
 */
namespace QuaviNia.XTime.Wechat.Tenpay.Tenpay.Admin.Dto;

public class RefundOrderRequestDto
{
    public Guid PaymentId { get; set; }
    public string? OutTradeNumber { get; set; }
    public string? TransactionId { get; set; }
    public string? OutRefundNumber { get; set; }
    public string? Reason { get; set; }
    public string? NotifyUrl { get; set; }
    public int Total { get; set; }
    public int Refund { get; set; }
}

public class GetRefundOrderByRefundNoRequestDto
{
    public Guid PaymentId { get; set; }
    public string? OutRefundNumber { get; set; }
}
