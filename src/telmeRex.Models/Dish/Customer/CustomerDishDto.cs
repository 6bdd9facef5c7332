/*
 * Dish shown to customers; categories and additions are id arrays, and params are id, name and
 * value triples.
 */
namespace telmeRex.Models.Dish.Customer;

public class CustomerDishDto
{
    public Guid Id { get; set; }
    public Guid MenuId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public int Price { get; set; }
    public string Image { get; set; }
    public bool IsAddition { get; set; }
    public bool IsHidden { get; set; }
    public Guid[] Categories { get; set; }
    public CustomerDishDtoParam[] Params { get; set; }
    public Guid[] Additions { get; set; }
}
