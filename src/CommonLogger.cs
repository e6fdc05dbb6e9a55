namespace Common.Business.Components;

public static class CommonLogger
{
    /// <summary>Appends the exception to the file in the program's folder.</summary>
    public static void LogToFile(string fileName, Exception ex)
    {
        File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + fileName, DateTime.Now + " " + ex + Environment.NewLine);
    }
}
