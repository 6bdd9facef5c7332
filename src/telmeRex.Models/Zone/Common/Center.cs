/*
 * Circle given by a latitude, longitude and radius, all floats.
 */
namespace telmeRex.Models.Zone.Common;

public class Center
{
    public float Lat { get; set; }
    public float Lng { get; set; }
    public float Radius { get; set; }
}
