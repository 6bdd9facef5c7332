/*
 * Point given as longitude then latitude; record equality compares both values.
 */
namespace telmeRex.Models.Common;

public record ZonePoint(double Lng, double Lat);
