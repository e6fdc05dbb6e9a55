/*
 * Data access for an SMS push process against the "mideno" connection. It reads due broadcasts,
 * blocked numbers and whitelisted numbers, and it writes send logs and failure logs. Most methods
 * build SQL text and pass each value through SqlEscape. Phone numbers and passwords are stored
 * with SQL Server EncryptByKey and read back with DecryptByKey, and those queries start with
 * SQLKey. InsertBulkLog returns the new row id, which UpdateBulkLog takes as bulkID. Each method
 * handles failure differently: some return null, false, zero or an empty list, UpdateBulkLog lets
 * errors pass up, and GetWhitelistMsisdns logs and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.SqlClient;
using System.Configuration;

using Common.Business.Components;
using Common.Business.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;

using Business.Entities;
namespace MTProcessor2.Data
{
    public class MTPrecessorDAC
    {
        /// <summary>
        /// One instance per DAC object. It runs the stored procedure and text queries, but not
        /// InsertBulkLog, which opens its own Enterprise Library Database.
        /// </summary>
        DACManager DACmgt = new DACManager();
        /// <summary>
        /// Set once when the object is built, so getBroadcastList names its log file after that day
        /// and not the day the failure happens.
        /// </summary>
        DateTime date = DateTime.Now;
        /// <summary>
        /// Read once per process from appSettings key "SQLKEY". It goes in front of every query
        /// here that calls EncryptByKey or DecryptByKey, because those functions need a symmetric
        /// key to be open in the session.
        /// </summary>
        static string SQLKey = ConfigurationManager.AppSettings.Get("SQLKEY");

        /// <summary>
        /// Escapes a value for use inside a quoted SQL literal.
        /// </summary>
        private static string SqlEscape(object value)
        {
            // Doubles single quotes so a value stays inside its '...' literal. For example, it's
            // becomes it''s. A null value gives an empty string, so it is stored as '' and not as
            // SQL NULL.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// To get all the records of broadcast that has the same broadcastTime as current time.
        /// </summary>
        /// <param name="isCritical"> 1. fetch critical message, 0. fetch non-critical message </param>
        /// <returns>DataSet of the broadcasts, or null on failure</returns>
        public DataSet getBroadcastList(Boolean isCritical)
        {
            try
            {
                // isCritical is the only parameter passed to GetBroadcastNow.
                return DACmgt.RetrieveDataSet_SP("GetBroadcastNow", "mideno", isCritical);
            }
            catch (Exception ex)
            {
                // Year, month and day are joined without zero padding, so month 3 and day 5 give
                // the segment "35". InsertBulkLog uses the padded yyyyMMdd form instead.
                CommonLogger.LogToFile("MTProcessorDAC" + this.date.Year.ToString() + this.date.Month.ToString() + this.date.Day.ToString() + ".txt", ex);
                return null;
            }

        }

        /// <summary>
        /// Check if the number has been blocked
        /// </summary>
        /// <param name="number">Specified number</param>
        /// <returns></returns>
        public bool isBlockList(string number)
        {
            try
            {
                string sql = SQLKey + "SELECT id";
                sql += " from dbo.MIDENO_BlockNoList";
                // The stored column is encrypted, so each row is decrypted in SQL and compared as
                // varchar text with the escaped number.
                sql += " where convert(varchar,DecryptByKey(phoneNumber)) = '" + SqlEscape(number) + "'";
                int i = DACmgt.ExecuteNonQueryWithReturnID(sql, "mideno");
                // A number counts as blocked only when the helper returns a positive value. Zero
                // or a negative value means the number is not blocked.
                if (i > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                DateTime dateTime = DateTime.Now;
                CommonLogger.LogToFile("MTProcessorDAC" + dateTime.Year.ToString() + dateTime.Month.ToString() + dateTime.Day.ToString(), ex);
                // If the lookup fails, the number is treated as not blocked.
                return false;
            }
        }

        /// <summary>
        /// To get the all the number in blocklist
        /// </summary>
        /// <returns></returns>
        public List<string> GetBlockList()
        {
            try
            {
                string sql = SQLKey + @"SELECT Convert(varchar, DecryptByKey(phoneNumber)) as phoneNumber from dbo.MIDENO_BlockNoList";
                // Returns one string for each row. If the query fails, the method falls through to
                // an empty list and does not return null.
                return DACmgt.GetColumnValues(sql, "mideno");
            }
            catch (Exception ex)
            {
                DateTime dateTime = DateTime.Now;
                CommonLogger.LogToFile("MTProcessorDAC" + dateTime.Year.ToString() + dateTime.Month.ToString() + dateTime.Day.ToString(), ex);
            }
            return new List<string>();
        }

        /// <summary>
        /// To insert log record after sending out SMS
        /// </summary>
        /// <param name="param">Push API info</param>
        /// <returns>Inserted ID</returns>
        public int InsertBulkLog(MIDENO_PushAPI param, bool endOfRetry)
        {
            // Msisdn and Password are encrypted with PasswordFieldSymmetricKey. Text and UserID
            // use N'' literals so Unicode text survives. isSystem is always '0'. Price and
            // CountryID become SQL NULL when they are blank, and every other value is sent as a
            // quoted string. SCOPE_IDENTITY in the same batch gives back the id of this insert.
            string sql = SQLKey + "INSERT INTO dbo.MIDENO_BulkLog_Daily" +
                                "(deptCode, campaignCode, msisdn, keyid, MTMessage, Priority, type, userid, password, status, isSystem, " +
                                "adHocUserID, groupID, mtid, TelcoId, SmsCount, IntOp,currency,price,countryid)" +
                                "VALUES('" +
                                        SqlEscape(param.DeptCode) + "','" +
                                        SqlEscape(param.CampaignID) + "',EncryptByKey(Key_GUID('PasswordFieldSymmetricKey'),'" +
                                        SqlEscape(param.Msisdn) + "'),'" +
                                        SqlEscape(param.Keyword) + "',N'" +
                                        SqlEscape(param.Text) + "','" +
                                        SqlEscape(param.Priority) + "','" +
                                        SqlEscape(param.Type) + "',N'" +
                                        SqlEscape(param.UserID) + "',EncryptByKey(Key_GUID('PasswordFieldSymmetricKey'),'" +
                                        SqlEscape(param.Password) + "'),'" +
                                        SqlEscape(param.Status) + "','" +
                                        "0" + "','" +
                                        SqlEscape(param.ADHocUser) + "','" +
                                        SqlEscape(param.GroupID) + "','" +
                                        SqlEscape(param.MTID) + "','" +
                                        SqlEscape(param.TelcoID) + "','" +
                                        SqlEscape(param.SMSCount) + "','" +
                                        SqlEscape(param.IntOp) + "','" +
                                        SqlEscape(param.Currency) + "'," +
                                        (string.IsNullOrWhiteSpace(param.Price) ? "NULL" : "'" + SqlEscape(param.Price) + "'") + "," +
                                        (string.IsNullOrWhiteSpace(param.CountryID) ? "NULL" : "'" + SqlEscape(param.CountryID) + "'") + ")" +
                                        "SELECT SCOPE_IDENTITY();";

            try
            {
                Database db = DatabaseFactory.CreateDatabase("mideno");
                using (DbCommand dbcom = db.GetSqlStringCommand(sql))
                {
                    // ExecuteScalar returns the identity as a numeric value, and Convert.ToInt32
                    // narrows it to the int that UpdateBulkLog expects.
                    return Convert.ToInt32(db.ExecuteScalar(dbcom));
                }
            }
            catch (Exception ex)
            {
                // The error is logged only when the caller says this is the last retry. Earlier
                // attempts fail silently and return 0.
                if (endOfRetry)
                {
                    CommonLogger.LogToFile("MTProcessorDAC" + DateTime.Now.ToString("yyyyMMdd") + ".txt", ex);
                }
                return 0;
            }
        }

        /// <summary>
        /// To insert exception log after fail sending out SMS
        /// </summary>
        /// <param name="Param">Push API info</param>
        /// <returns>Execution status</returns>
        public bool insBulkExceptionLog(MIDENO_PushAPI Param)
        {
            try
            {
                // Records a failed send. Status is stored as errorcode, and only msisdn is
                // encrypted.
                string sql = SQLKey + "INSERT INTO dbo.MIDENO_ExceptionLogBulk " +
                "(msisdn,campaignCode,errorcode,shortcode,keyword, deptCode)" +
                "VALUES " +
                "(EncryptByKey(Key_GUID('PasswordFieldSymmetricKey'),'" + SqlEscape(Param.Msisdn) + "'),'" +
                                      SqlEscape(Param.CampaignID) + "','" +
                                      SqlEscape(Param.Status) + "','" +
                                      SqlEscape(Param.ShortCode) + "','" +
                                      SqlEscape(Param.Keyword) + "','" +
                                      SqlEscape(Param.DeptCode) + "')";

                return DACmgt.ExecuteNonQuery(sql, "mideno");
            }
            catch (Exception ex)
            {
                DateTime dateTime = DateTime.Now;
                CommonLogger.LogToFile("MIDENO_PushAPI_DAC" + dateTime.Year.ToString() + dateTime.Month.ToString() + dateTime.Day.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// To Update the bulk log after
        /// </summary>
        /// <param name="param">Push API info</param>
        /// <param name="bulkID">Log ID</param>
        public void UpdateBulkLog(MIDENO_PushAPI param, int bulkID)
        {
            // No SQLKey prefix is used because no column here is encrypted. bulkID is an int, so
            // it is added without quotes.
            string sql = "UPDATE MIDENO_BulkLog_Daily " +
                "SET mtid='" + SqlEscape(param.MTID) + "', " +
                " status='" + SqlEscape(param.Status) + "'," +
                " TelcoId='" + SqlEscape(param.TelcoID) + "', " +
                " SmsCount='" + SqlEscape(param.SMSCount) + "', " +
                " IntOp='" + SqlEscape(param.IntOp) + "' " +
                " WHERE id=" + bulkID.ToString();
            // There is no try/catch, so database errors reach the caller.
            DACmgt.ExecuteNonQuery(sql, "mideno");
        }
        /// <summary>
        /// To get the white list numbers
        /// </summary>
        /// <returns></returns>
        public List<string> GetWhitelistMsisdns()
        {
            string sSQLQuery = string.Empty;

            try
            {
                // Unlike GetBlockList, a failure here is logged to a fixed file name and then
                // rethrown, not turned into an empty list.
                sSQLQuery = SQLKey + " SELECT convert(varchar,DecryptByKey(Msisdn)) from dbo.MIDENO_Whitelist";
                return DACmgt.GetColumnValues(sSQLQuery, "mideno");
            }
            catch (Exception ex)
            {
                CommonLogger.LogToFile("MTProcessorDAC.txt", ex);
                throw ex;
            }
        }
    }
}
