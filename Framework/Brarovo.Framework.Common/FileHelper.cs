using System.IO;
using System.Linq;

namespace Brarovo.Framework.Common
{
    public static class FileHelper
    {
        /// <summary>
        /// Делает из текста имя файла, заменяя недопустимые в имени символы на replacement.
        /// </summary>
        public static string NormalizeFileName(string name, char replacement)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? replacement : c).ToArray());
        }
    }
}
