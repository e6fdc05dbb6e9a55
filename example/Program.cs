/*
 * Builds a fresh database from schema.sql, seeds it with encrypted block and white list numbers
 * and one broadcast, then calls each MTPrecessorDAC method once and prints the results. Run does
 * each seeding write against the "mideno" connection string, binding values as @p0, @p1 and so on.
 * CreateDatabase must run first, as it deletes mideno.db.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Business.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.Practices.EnterpriseLibrary.Data;
using MTProcessor2.Data;

namespace Example;

public static class Program
{
    public const string BlockList = "MIDENO_BlockNoList (phoneNumber)", Whitelist = "MIDENO_Whitelist (Msisdn)",
        InsertBroadcast = "INSERT INTO dbo.MIDENO_Broadcast (message, broadcastTime, isCritical) VALUES (@p0, @p1, @p2)";
    /// <summary>
    /// Prepended to SQL with nothing between, so any statement it holds must end by itself.
    /// </summary>
    public static readonly string SQLKey = ConfigurationManager.AppSettings.Get("SQLKEY");

    public static void Main()
    {
        CreateDatabase();
        AddNumbers(BlockList, "60121111111", "60122222222");
        AddNumbers(Whitelist, "60133333333");
        Run(InsertBroadcast, "Due now", DateTime.Now, true);
        MTPrecessorDAC dac = new MTPrecessorDAC();
        MIDENO_PushAPI sms = new MIDENO_PushAPI { Msisdn = "60144444444", Text = "It's on" };
        Console.WriteLine("getBroadcastList: " + string.Join(", ", dac.getBroadcastList(true).Tables[0].Rows[0].ItemArray));
        Console.WriteLine("isBlockList: " + dac.isBlockList("60121111111"));
        Console.WriteLine("GetBlockList: " + string.Join(", ", dac.GetBlockList()));
        Console.WriteLine("GetWhitelistMsisdns: " + string.Join(", ", dac.GetWhitelistMsisdns()));
        Console.WriteLine("InsertBulkLog: " + dac.InsertBulkLog(sms, true));
        dac.UpdateBulkLog(sms, 1);
        Console.WriteLine("insBulkExceptionLog: " + dac.insBulkExceptionLog(sms));
    }

    /// <summary>Puts schema.sql into a fresh mideno.db.</summary>
    public static void CreateDatabase()
    {
        File.Delete("mideno.db");
        // Lines holding only GO split the script into batches that run one at a time, so a CREATE
        // PROCEDURE batch holds just that procedure.
        foreach (string batch in Regex.Split(File.ReadAllText(AppContext.BaseDirectory + "schema.sql"), @"^GO\s*$", RegexOptions.Multiline))
        {
            Run(batch);
        }
    }

    /// <summary>Adds the numbers, encrypted, to the BlockList or Whitelist.</summary>
    public static void AddNumbers(string tableColumn, params string[] numbers)
    {
        foreach (string number in numbers)
        {
            // Only the number is bound; Whitelist, for one, gives INSERT INTO dbo.MIDENO_Whitelist
            // (Msisdn) VALUES (EncryptByKey(...), @p0).
            Run(SQLKey + "INSERT INTO dbo." + tableColumn + " VALUES (EncryptByKey(Key_GUID('PasswordFieldSymmetricKey'), @p0))", number);
        }
    }

    /// <summary>Runs the SQL with the values as @p0, @p1 and so on.</summary>
    public static DataSet Run(string sql, params object[] values)
    {
        Database db = DatabaseFactory.CreateDatabase("mideno");
        DbCommand command = db.GetSqlStringCommand(sql);
        command.Parameters.AddRange(values.Select((value, i) => new SqliteParameter("@p" + i, value)).ToArray());
        return db.ExecuteDataSet(command);
    }
}
