/*
 * Join input carrying phone, number of persons and a comment.
 */
namespace telmeRex.Models.Order.Customer;

public class CustomerOrderJoinModel
{
    public string Phone { get; set; }
    public int Persons { get; set; }
    public string Comment { get; set; }
}
