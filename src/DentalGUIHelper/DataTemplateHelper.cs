/*
 * Parses XAML DataTemplate strings with the default WPF presentation and x namespaces. Each result
 * is cached under the Base64 SHA-256 hash of the string's UTF-8 bytes, so identical strings are
 * parsed once per process.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Markup;

namespace DentalGUIHelper
{
    public class DataTemplateHelper
    {
        private static ConcurrentDictionary<string, DataTemplate> _templateCache = new ConcurrentDictionary<string, DataTemplate>();

        public static DataTemplate CreateOrGetCachedDataTemplate(string dataTemplate)
        {
            var pc = new ParserContext();
            pc.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            pc.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");

            using var sha256 = SHA256.Create();
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(dataTemplate));
            var hash = System.Convert.ToBase64String(hashBytes);
            // Under concurrent calls GetOrAdd may run the parse more than once, but only one
            // result is stored. A root that is not a DataTemplate caches null.
            return _templateCache.GetOrAdd(hash, (k) => XamlReader.Parse(dataTemplate, pc) as DataTemplate);
        }
    }
}
