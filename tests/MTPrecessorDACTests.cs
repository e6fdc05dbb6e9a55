/*
 * Checks MTPrecessorDAC with the Program helpers, against a database the constructor rebuilds
 * before each test, as xUnit makes a new instance per test. The cases cover list lookups,
 * broadcasts due now, what the send logs store and what each method does once mideno.db is gone.
 */
using System.Data;
using Business.Entities;
using MTProcessor2.Data;
using Xunit;
using static Example.Program;

namespace Tests;

public class MTPrecessorDACTests
{
    private readonly MTPrecessorDAC dac = new MTPrecessorDAC();

    public MTPrecessorDACTests()
    {
        CreateDatabase();
    }

    [Fact]
    public void BlockListAndWhitelistHoldOnlyTheirOwnNumbers()
    {
        AddNumbers(BlockList, "601", "602");
        AddNumbers(Whitelist, "603", "604");
        Assert.True(dac.isBlockList("602"));
        Assert.False(dac.isBlockList("603"));
        Assert.Equal(new[] { "601", "602" }, dac.GetBlockList());
        Assert.Equal(new[] { "603", "604" }, dac.GetWhitelistMsisdns());
    }

    [Fact]
    public void GetBroadcastListGivesThisMinutesOfTheAskedCriticality()
    {
        // Of these three, only the first is both due now and critical.
        Run(InsertBroadcast, "now", DateTime.Now, true);
        Run(InsertBroadcast, "later", DateTime.Now.AddMinutes(5), true);
        Run(InsertBroadcast, "not critical", DateTime.Now, false);
        Assert.Equal(new[] { "now" }, dac.getBroadcastList(true).Tables[0].AsEnumerable().Select(row => row["message"]));
    }

    [Fact]
    public void LogsHoldWhatIsSent()
    {
        MIDENO_PushAPI sms = new MIDENO_PushAPI { Msisdn = "601", Password = "pw", Text = "It's on", Status = "E42", Price = "" };
        Assert.Equal(1, dac.InsertBulkLog(sms, true));
        // The returns 1 then 2 are the new log rows' ids; row 2 gets the update below.
        Assert.Equal(2, dac.InsertBulkLog(sms, true));
        dac.UpdateBulkLog(new MIDENO_PushAPI { MTID = "MT1", Status = "SENT", TelcoID = "2", SMSCount = "3", IntOp = "1" }, 2);
        Assert.True(dac.insBulkExceptionLog(sms));
        string msisdn = SQLKey + "SELECT convert(varchar, DecryptByKey(msisdn)), ";
        DataRowCollection rows = Run(msisdn + "convert(varchar, DecryptByKey(password)), MTMessage, price, mtid, status, TelcoId, SmsCount, IntOp FROM dbo.MIDENO_BulkLog_Daily").Tables[0].Rows;
        // The empty Price reads back as null, while MTID, TelcoID, SMSCount and IntOp, left null,
        // read back empty.
        Assert.Equal(new object[] { "601", "pw", "It's on", DBNull.Value, "", "E42", "", "", "" }, rows[0].ItemArray);
        Assert.Equal(new object[] { "601", "pw", "It's on", DBNull.Value, "MT1", "SENT", "2", "3", "1" }, rows[1].ItemArray);
        Assert.Equal(new object[] { "601", "E42" }, Run(msisdn + "errorcode FROM dbo.MIDENO_ExceptionLogBulk").Tables[0].Rows[0].ItemArray);
    }

    [Fact]
    public void JobsReportFailureOnADatabaseWithoutTables()
    {
        // Without mideno.db the tables are gone; every call but GetWhitelistMsisdns returns false,
        // empty, null or 0 instead of throwing.
        File.Delete("mideno.db");
        MIDENO_PushAPI sms = new MIDENO_PushAPI { Text = "Hi" };
        Assert.False(dac.isBlockList("601"));
        Assert.Empty(dac.GetBlockList());
        Assert.Null(dac.getBroadcastList(true));
        Assert.False(dac.insBulkExceptionLog(sms));
        Assert.ThrowsAny<Exception>(() => dac.GetWhitelistMsisdns());
        // Named by today's date as yyyyMMdd and deleted first, so File.Exists shows only what this
        // test wrote.
        string log = AppContext.BaseDirectory + "MTProcessorDAC" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
        File.Delete(log);
        // Only the call with true writes the failure log.
        Assert.Equal(0, dac.InsertBulkLog(sms, false));
        Assert.False(File.Exists(log));
        Assert.Equal(0, dac.InsertBulkLog(sms, true));
        Assert.True(File.Exists(log));
    }
}
