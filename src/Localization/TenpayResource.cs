/*
 * Empty type with no members, so only its Type is of use.
 */
namespace QuaviNia.XTime.Wechat.Tenpay.Localization;

public class TenpayResource { }
