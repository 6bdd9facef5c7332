/*
 * Customer order update input: date, phone, persons and comment.
 */
namespace telmeRex.Models.Order.Customer;

public class CustomerOrderUpdateModel
{
    public DateTime Date { get; set; }
    public string Phone { get; set; }
    public int Persons { get; set; }
    public string Comment { get; set; }
}
