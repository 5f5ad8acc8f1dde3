/*
 * Keeps process runs and their samples in two SQLite tables in one file. Each public call opens
 * its own connection, binds its values to positional parameters named $0, $1 and so on through
 * Command, and then closes the connection, so no connection is shared between calls. A run is
 * inserted once and updated once on completion. Samples are appended in batches and read back in
 * time order, and CleanupExpired removes runs past the retention window along with their samples.
 */
using BRAVANIA.Process.Models;
using Microsoft.Data.Sqlite;
using SDM.Plugin.SDK.Registration;

namespace Plugin.Platform.Process.Historian;

/// <summary>SQLite 파일에 공정 실행과 샘플을 저장합니다.</summary>
[Registration.Singleton<IProcessDataStore>]
public sealed class SqliteProcessDataStore : IProcessDataStore
{
    private readonly ProcessHistorianOptions _options;
    private readonly string _databasePath;

    public SqliteProcessDataStore(ProcessHistorianOptions options, string databasePath = "process_history.db")
    {
        _options = options;
        _databasePath = databasePath;
        // The columns have no declared types, so each value keeps the type it was bound with. The
        // readers below read the columns by position, so this column order must match them.
        Execute("""
            CREATE TABLE IF NOT EXISTS ProcessRuns (ExecutionId PRIMARY KEY, RecipeName, RecipeVersionNo, DriverName,
                ChamberKey, LotId, StartTime, EndTime, Success, ErrorMessage, Status);
            CREATE TABLE IF NOT EXISTS ProcessSamples (ExecutionId, Timestamp, Name, Value);
            """);
    }

    /// <summary>
    /// The row always starts with a NULL end time, Success 0 and a NULL error, whatever the record
    /// holds in those fields. A second insert with the same ExecutionId fails on the primary key.
    /// </summary>
    public void BeginRun(ProcessRunRecord run) => Execute(
        "INSERT INTO ProcessRuns VALUES ($0, $1, $2, $3, $4, $5, $6, NULL, 0, NULL, $7)", run.ExecutionId, run.RecipeName,
        run.RecipeVersionNo, run.DriverName, run.ChamberKey, run.LotId, run.StartTime, run.Status);

    /// <summary>
    /// An id with no row updates nothing and raises no error.
    /// </summary>
    public void CompleteRun(Guid executionId, DateTime endTime, bool success, string? errorMessage, ProcessRunStatus runStatus) => Execute(
        "UPDATE ProcessRuns SET EndTime = $0, Success = $1, ErrorMessage = $2, Status = $3 WHERE ExecutionId = $4",
        endTime, success, errorMessage, runStatus, executionId);

    public void Append(IReadOnlyList<ProcessSampleRecord> samples)
    {
        // Once the file grows past the cap, samples are dropped silently. For example, a cap of
        // 100 means 104,857,600 bytes. A cap of 0 or less turns the check off, and the long
        // literals keep the product in long arithmetic.
        if (samples.Count == 0 || (_options.MaxDatabaseSizeMb > 0 &&
            new FileInfo(_databasePath).Length > _options.MaxDatabaseSizeMb * 1024L * 1024L))
            return;
        using var connection = Open();
        // All inserts in a batch commit together; if one throws, the transaction is disposed
        // without a commit and none of them are kept.
        using var transaction = connection.BeginTransaction();
        foreach (var sample in samples)
            Command(connection, "INSERT INTO ProcessSamples VALUES ($0, $1, $2, $3)",
                sample.ExecutionId, sample.Timestamp, sample.Name, sample.Value).ExecuteNonQuery();
        transaction.Commit();
    }

    /// <summary>
    /// A null recipe or lot turns that filter off. BETWEEN includes both bounds. Rows come newest
    /// start first, at most maxCount of them.
    /// </summary>
    public Task<IReadOnlyList<ProcessRunRecord>> QueryRunsAsync(
        DateTime from, DateTime to, string? recipeName = null, string? lotId = null,
        int maxCount = 100, CancellationToken ct = default) => QueryAsync("""
            SELECT * FROM ProcessRuns WHERE StartTime BETWEEN $0 AND $1
                AND ($2 IS NULL OR RecipeName = $2) AND ($3 IS NULL OR LotId = $3)
            ORDER BY StartTime DESC LIMIT $4
            """, r => new ProcessRunRecord(r.GetGuid(0), r.GetString(1), r.GetString(2), r.GetString(3), r.GetString(4),
                r[5] as string, r.GetDateTime(6), r.IsDBNull(7) ? null : r.GetDateTime(7), r.GetBoolean(8), r[9] as string,
                (ProcessRunStatus)r.GetInt32(10)),
            ct, from, to, recipeName, lotId, maxCount);

    public Task<IReadOnlyList<ProcessSampleRecord>> QuerySamplesAsync(
        Guid executionId, int maxCount = 200000, CancellationToken ct = default) => QueryAsync(
            "SELECT * FROM ProcessSamples WHERE ExecutionId = $0 ORDER BY Timestamp, rowid LIMIT $1",
            r => new ProcessSampleRecord(executionId, r.GetDateTime(1), r.GetString(2), r.GetDouble(3)),
            ct, executionId, maxCount);

    public int CleanupExpired()
    {
        // RetentionDays of 0 keeps everything.
        if (_options.RetentionDays == 0) return 0;
        var cutoff = DateTime.Now.AddDays(-_options.RetentionDays);
        // Samples are deleted first because their subquery finds them through the run rows that
        // the second statement removes. The result adds both counts: one expired run with one
        // sample gives 2.
        return Execute("DELETE FROM ProcessSamples WHERE ExecutionId IN (SELECT ExecutionId FROM ProcessRuns WHERE StartTime < $0)", cutoff)
            + Execute("DELETE FROM ProcessRuns WHERE StartTime < $0", cutoff);
    }

    private SqliteConnection Open()
    {
        var connection = new SqliteConnection("Data Source=" + _databasePath);
        connection.Open();
        return connection;
    }

    private static SqliteCommand Command(SqliteConnection connection, string sql, params object?[] values)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        for (var i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("$" + i, values[i] ?? DBNull.Value);
        return command;
    }

    private int Execute(string sql, params object?[] values)
    {
        using var connection = Open();
        return Command(connection, sql, values).ExecuteNonQuery();
    }

    private async Task<IReadOnlyList<T>> QueryAsync<T>(string sql, Func<SqliteDataReader, T> read, CancellationToken ct,
        params object?[] values)
    {
        // The reader is disposed before the connection. All rows are read into the list before the
        // method returns.
        await using var connection = Open();
        await using var reader = await Command(connection, sql, values).ExecuteReaderAsync(ct);
        var rows = new List<T>();
        while (await reader.ReadAsync(ct)) rows.Add(read(reader));
        return rows;
    }
}
