/*
 * One entry in an order's status history: a byte status code, a message, who created it and when.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class OrderStatus
{
    public Guid Id { get; set; }
    public Guid OrderId { get; set; }
    public byte Status { get; set; }
    public string Message { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
    public virtual Order Order { get; set; }
}
