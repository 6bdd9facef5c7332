/*
 * Extra address details carried optionally by customer order models.
 */
namespace telmeRex.Models.Common;

public class AddressDetails
{
}
