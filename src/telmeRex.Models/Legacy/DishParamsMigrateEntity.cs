/*
 * Legacy nutrition and weight values for one dish, with every field kept as text.
 */
namespace telmeRex.Models.Legacy;

public class DishParamsMigrateEntity
{
    public Guid DishId { get; set; }
    public string WeightVolume { get; set; }
    public string Proteins { get; set; }
    public string Carbohydrates { get; set; }
    public string Fats { get; set; }
    public string Kcal { get; set; }
}
