/*
 * Rewrites the SQL of tagged EF commands in place just before EF sends them, so the rows they
 * select or update are row-locked and rows locked by other transactions are skipped. The four
 * overrides for sync and async reader and non-query execution all route through one static helper
 * and pass EF's result through unchanged.
 */
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace telmeRex.PostgreSQL.Restaurant.Interceptors;

/// <summary>
/// Adds <c>FOR UPDATE SKIP LOCKED</c> to the queries tagged <c>SkipLocked</c>: after the last <c>LIMIT</c>
/// (inside the sub-select that EF writes for <c>ExecuteUpdate</c> with <c>Take</c>), else at the end.
/// </summary>
public class SkipLockedInterceptor : DbCommandInterceptor
{
    /// <summary>
    /// EF's TagWith("SkipLocked") emits this comment line at the start of the SQL, and the check
    /// below is a prefix test, so this tag has to be the first one applied to the query.
    /// </summary>
    private const string Tag = "-- SkipLocked";

    private static readonly Regex LastLimit = new(@"LIMIT @\w+", RegexOptions.RightToLeft);

    public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData,
        InterceptionResult<DbDataReader> result)
    {
        AddSkipLocked(command);
        // Returning result unchanged lets EF execute the edited command normally.
        return result;
    }

    public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command,
        CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
    {
        AddSkipLocked(command);
        return ValueTask.FromResult(result);
    }

    public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData,
        InterceptionResult<int> result)
    {
        AddSkipLocked(command);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command,
        CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        AddSkipLocked(command);
        return ValueTask.FromResult(result);
    }

    private static void AddSkipLocked(DbCommand command)
    {
        if (!command.CommandText.StartsWith(Tag, StringComparison.Ordinal))
        {
            return;
        }

        var text = command.CommandText.TrimEnd();
        var limit = LastLimit.Match(text);
        // For text ending in "WHERE id IN (SELECT ... LIMIT @p0)", the match ends right after @p0,
        // so the clause goes inside the parentheses and locks the sub-select's rows; with no match
        // it is appended to the trimmed text.
        var position = limit.Success ? limit.Index + limit.Length : text.Length;
        command.CommandText = text.Insert(position, " FOR UPDATE SKIP LOCKED");
    }
}
