/*
 * Run timing for a named worker: period, last and next run times, and an enabled flag.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class WorkerSettings
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int Period { get; set; }
    public DateTime LastRunAt { get; set; }
    public DateTime NextRunAt { get; set; }
    public bool IsEnabled { get; set; }
    /// <summary>
    /// Counts from the current UTC time, not from LastRunAt; for example, Period 60 gives now plus
    /// 60 seconds.
    /// </summary>
    public DateTime GetNextRun() => DateTime.UtcNow.AddSeconds(Period);
}
