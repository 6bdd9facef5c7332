/*
 * Category as shown to customers, with its menu id, an optional sort and, when present, today's
 * active period.
 */
namespace telmeRex.Models.Category.Customer;

public class CustomerCategoryDto
{
    public Guid Id { get; set; }
    public Guid MenuId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Code { get; set; }
    public int? Sort { get; set; }
    public ActivePeriodDto? ActivePeriodAtCurrentDay { get; set; }
}
