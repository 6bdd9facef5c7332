/*
 * Builds image URLs by appending a file name to a base URL. It falls back to a fixed default file
 * when the name is null or empty, and the base is used as is, so it must end with its own
 * separator.
 */
namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class ImageHelper
{
    public static string GetDishImageUrl(string url, string image) =>
        string.IsNullOrEmpty(image) ? url + "dish_logo_default.png" : url + image;
    
    public static string GetRestaurantLogoUrl(string url, string image) =>
        string.IsNullOrEmpty(image) ? url + "restaurant_logo_default.png" : url + image;
    
    public static string GetRestaurantBackgroundUrl(string url, string image) =>
        string.IsNullOrEmpty(image) ? url + "restaurant_background_default.png" : url + image;
}
