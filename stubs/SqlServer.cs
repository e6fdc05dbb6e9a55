// Stand-in for Microsoft SQL Server: a SQLite command that takes the T-SQL of src/ and src/schema.sql.
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer;

public class SqlServerCommand : SqliteCommand
{
    /// <summary>
    /// Unlike SQL Server, CREATE MASTER KEY, CERTIFICATE and SYMMETRIC KEY statements are dropped,
    /// and OPEN SYMMETRIC KEY builds an AES key from the MD5 hash of the key name alone, without
    /// checking any password or certificate.
    /// </summary>
    private static readonly Regex TSql = new Regex(@"N?(?<text>'(?:[^']|'')*')|\bdbo\.|OPEN SYMMETRIC KEY (?<key>\w+)[^;]*;"
        + @"|CREATE (MASTER KEY|CERTIFICATE|SYMMETRIC KEY)[^;]*|\b(?<function>convert|DATEDIFF)\((?<name>\w+),\s*|(?<identity>\bint IDENTITY\(1,1\))|\)\s*SELECT SCOPE_IDENTITY\(\)", RegexOptions.IgnoreCase);
    private static readonly Regex Procedure = new Regex(@"^\s*CREATE PROCEDURE (?:dbo\.)?(\w+)(?:\s+(@\w+)[^@]*?)*?\s+AS\b(.*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    /// <summary>
    /// The open key lasts only for this command; SQL Server keeps it open for the session.
    /// </summary>
    private Aes key;

    public override CommandType CommandType { get; set; } = CommandType.Text;

    /// <summary>Runs the command as SQL Server would.</summary>
    public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
    {
        Match procedure = Procedure.Match(CommandText);
        if (CommandType == CommandType.StoredProcedure)
        {
            SqliteCommand find = new SqliteCommand("SELECT definition FROM procedures WHERE name = @name", Connection);
            find.Parameters.AddWithValue("@name", CommandText);
            procedure = Procedure.Match((string)find.ExecuteScalar());
            for (int i = 0; i < Parameters.Count; i++)
            {
                Parameters[i].ParameterName = procedure.Groups[2].Captures[i].Value;
            }
            CommandText = procedure.Groups[3].Value;
        }
        else if (procedure.Success)
        {
            Parameters.AddWithValue("@name", procedure.Groups[1].Value);
            Parameters.AddWithValue("@definition", CommandText);
            CommandText = "CREATE TABLE IF NOT EXISTS procedures (name PRIMARY KEY, definition); INSERT INTO procedures VALUES (@name, @definition)";
        }
        CommandText = TSql.Replace(CommandText, Translate);
        Connection.CreateFunction("Key_GUID", (string name) => MD5.HashData(Encoding.UTF8.GetBytes(name)));
        Connection.CreateFunction("EncryptByKey", (byte[] guid, string text) => key != null && guid.SequenceEqual(key.Key) ? Encrypt(text) : null);
        Connection.CreateFunction("DecryptByKey", (byte[] data) => key?.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        Connection.CreateFunction("convert_varchar", (byte[] value) => value == null ? null : Encoding.UTF8.GetString(value));
        Connection.CreateFunction("GETDATE", () => DateTime.Now);
        Connection.CreateFunction("DATEDIFF_minute", (DateTime start, DateTime end) => end.Ticks / TimeSpan.TicksPerMinute - start.Ticks / TimeSpan.TicksPerMinute);
        return base.ExecuteReader(behavior);
    }

    private string Translate(Match match)
    {
        if (match.Groups["key"].Success)
        {
            key = Aes.Create();
            key.Key = MD5.HashData(Encoding.UTF8.GetBytes(match.Groups["key"].Value));
        }
        return match.Groups["text"].Success ? match.Groups["text"].Value
            : match.Groups["function"].Success ? match.Groups["function"] + "_" + match.Groups["name"] + "("
            : match.Value.StartsWith(")") ? ");SELECT last_insert_rowid()"
            : match.Groups["identity"].Success ? "INTEGER" : "";
    }

    private byte[] Encrypt(string text)
    {
        key.GenerateIV();
        return key.IV.Concat(key.EncryptCbc(Encoding.UTF8.GetBytes(text), key.IV)).ToArray();
    }
}
