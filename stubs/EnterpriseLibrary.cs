// Stand-in for Enterprise Library's Data Access Application Block: the members that src/ calls.
using System.Configuration;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using SqlServer;

namespace Microsoft.Practices.EnterpriseLibrary.Data;

public static class DatabaseFactory
{
    /// <summary>The database of that connection string.</summary>
    public static Database CreateDatabase(string name)
    {
        return new Database(ConfigurationManager.ConnectionStrings[name].ConnectionString);
    }
}

public class Database(string connectionString)
{
    /// <summary>A command for the SQL text.</summary>
    public DbCommand GetSqlStringCommand(string query)
    {
        return new SqlServerCommand { CommandText = query };
    }

    /// <summary>The first column of the first row, or null.</summary>
    public object ExecuteScalar(DbCommand command)
    {
        return Execute(command, command.ExecuteScalar);
    }

    /// <summary>The number of rows changed.</summary>
    public int ExecuteNonQuery(DbCommand command)
    {
        return Execute(command, command.ExecuteNonQuery);
    }

    /// <summary>Every result set, one table each.</summary>
    public DataSet ExecuteDataSet(DbCommand command)
    {
        DataSet dataSet = new DataSet();
        Execute(command, () => new DataAdapter { SelectCommand = command }.Fill(dataSet));
        return dataSet;
    }

    /// <summary>Runs the stored procedure with the values in order.</summary>
    public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
    {
        DbCommand command = new SqlServerCommand { CommandType = CommandType.StoredProcedure, CommandText = storedProcedureName };
        command.Parameters.AddRange(parameterValues.Select(value => new SqliteParameter { Value = value }).ToArray());
        return ExecuteDataSet(command);
    }

    private T Execute<T>(DbCommand command, Func<T> run)
    {
        using (command.Connection = new SqliteConnection(connectionString))
        {
            command.Connection.Open();
            return run();
        }
    }

    private class DataAdapter : DbDataAdapter
    {
    }
}
