/*
 * Wraps one page of query results with the page number, the count of matching rows and an optional
 * caller-supplied overall total. The factories run the count and the page fetch against the
 * database as two separate queries.
 */
using Microsoft.EntityFrameworkCore;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public class PagedList<T>
{
    public int Page { get; set; }
    public int Total { get; set; }
    public int AllTotal { get; set; }
    public IEnumerable<T> Items { get; set; }

    public PagedList(IEnumerable<T> items, int count, int pageNumber)
    {
        Page = pageNumber;
        Total = count;
        Items = items;
    }

    public PagedList(IEnumerable<T> items, int count, int pageNumber, int allTotal) : this(items, count, pageNumber)
    {
        AllTotal = allTotal;
    }

    public static async Task<PagedList<T>> CreateAsync(IQueryable<T> source,
        int pageNumber,
        int limit,
        int allTotal = 0)
    {
        var count = await source.CountAsync();
        // pageNumber is 1-based, e.g. page 3 with limit 20 skips 40 rows and takes rows 41 to 60.
        var items = await source.Skip((pageNumber - 1) * limit)
            .Take(limit).ToListAsync();

        return new PagedList<T>(items, count, pageNumber, allTotal);
    }

    public static async Task<PagedList<T>> CreateSinglePageAsync(IQueryable<T> source, int pageNumber)
    {
        var count = await source.CountAsync();
        var items = await source.ToListAsync();

        // Everything is returned as one page, so both Total and AllTotal are the full count.
        return new PagedList<T>(items, count, pageNumber, count);
    }
}
