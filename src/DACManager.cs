using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Common.Business.Data;

public class DACManager
{
    /// <summary>Runs the stored procedure with the values in order.</summary>
    public DataSet RetrieveDataSet_SP(string spName, string dbName, params object[] parameterValues)
    {
        return DatabaseFactory.CreateDatabase(dbName).ExecuteDataSet(spName, parameterValues);
    }

    /// <summary>The ID that the SQL selects, or 0 when it selects none.</summary>
    public int ExecuteNonQueryWithReturnID(string sql, string dbName)
    {
        Database db = DatabaseFactory.CreateDatabase(dbName);
        return Convert.ToInt32(db.ExecuteScalar(db.GetSqlStringCommand(sql)));
    }

    /// <summary>The first column of every row that the SQL selects.</summary>
    public List<string> GetColumnValues(string sql, string dbName)
    {
        Database db = DatabaseFactory.CreateDatabase(dbName);
        return db.ExecuteDataSet(db.GetSqlStringCommand(sql)).Tables[0].AsEnumerable().Select(row => row[0].ToString()).ToList();
    }

    /// <summary>Runs the SQL; true when it changed a row.</summary>
    public bool ExecuteNonQuery(string sql, string dbName)
    {
        Database db = DatabaseFactory.CreateDatabase(dbName);
        return db.ExecuteNonQuery(db.GetSqlStringCommand(sql)) > 0;
    }
}
