using System.Security.Cryptography;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class FileHelper
{
    /// <summary>
    /// Метод для получения имени файла под хранение в базе
    /// </summary>
    /// <param name="id">Идентификатор сущности</param>
    /// <param name="suffix">Суффикс</param>
    /// <param name="fileName">Исходное имя файла</param>
    /// <returns>{Id}_{suffix}{расширение}</returns>
    public static string GetFileName(Guid id, string suffix, string fileName)
    {
        // The extension keeps its dot: "menu.png" with suffix "logo" gives "{id}_logo.png". No
        // extension adds nothing.
        return $"{id}_{suffix}{Path.GetExtension(fileName)}";
    }
}
