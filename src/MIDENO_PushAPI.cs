/*
 * Holds one outgoing text message as string properties, each null until set. The tests show
 * logging storing Msisdn and Password encrypted, Status as the exception log's error code, and
 * MTID, TelcoID, SMSCount and IntOp filled in by a later update.
 */
namespace Business.Entities;

public class MIDENO_PushAPI
{
    public string DeptCode { get; set; }
    public string CampaignID { get; set; }
    public string Msisdn { get; set; }
    public string Keyword { get; set; }
    public string Text { get; set; }
    public string Priority { get; set; }
    public string Type { get; set; }
    public string UserID { get; set; }
    public string Password { get; set; }
    public string Status { get; set; }
    public string ADHocUser { get; set; }
    public string GroupID { get; set; }
    public string MTID { get; set; }
    public string TelcoID { get; set; }
    public string SMSCount { get; set; }
    public string IntOp { get; set; }
    public string Currency { get; set; }
    public string Price { get; set; }
    public string CountryID { get; set; }
    public string ShortCode { get; set; }
}
