// A stand-in for Windows Management Instrumentation (WMI), which System.Management serves only on
// Windows: elsewhere it answers the calls that HardwareReport makes from a JSON repository file
// named by the environment variable WMI_REPOSITORY, one property a WMI class, each an array of
// instances, each a map of property to value: {"Win32_BaseBoard": [{"SerialNumber": "AB-12 3"}]}.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        // SELECT * FROM Class, with an optional WHERE Property = Value or WHERE Property <> Value;
        // the matching instances come in file order.
        public IEnumerable<ManagementObject> Get()
        {
            Match match = Regex.Match(query, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*(=|<>)\s*('[^']*'|\S+))?\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported query: " + query);
            }

            return ManagementObject.Instances(match.Groups[1].Value).Where(instance => !match.Groups[2].Success
                // As in WQL, an instance without the property matches neither = nor <>.
                || instance[match.Groups[2].Value] is object value
                && ManagementObject.Same(value, match.Groups[4].Value.Trim('\'')) == (match.Groups[3].Value == "="));
        }
    }

    public class ManagementObject
    {
        private readonly string path;
        private JsonElement properties;

        public ManagementObject(string path)
        {
            this.path = path;
        }

        // A string value comes as it is, any other as its JSON text; a missing one as null.
        public object this[string property]
        {
            get
            {
                JsonElement? value = Find(properties, property);
                return value?.ValueKind == JsonValueKind.String ? value.Value.GetString()
                    : value?.ValueKind == JsonValueKind.Null ? null : value?.GetRawText();
            }
        }

        // Loads the instance that the path class.key="value" names; fails, as WMI does, when none has it.
        public void Get()
        {
            Match match = Regex.Match(path, @"^(\w+)\.(\w+)=""(.*)""$");
            properties = Instances(match.Groups[1].Value)
                .FirstOrDefault(instance => Same(instance[match.Groups[2].Value], match.Groups[3].Value))?.properties
                ?? throw new InvalidOperationException("Not found: " + path);
        }

        // Nothing is held open.
        public void Dispose()
        {
        }

        internal static IEnumerable<ManagementObject> Instances(string className)
        {
            string file = Environment.GetEnvironmentVariable("WMI_REPOSITORY")
                ?? throw new InvalidOperationException("WMI_REPOSITORY names no repository file");
            JsonElement? instances = Find(JsonDocument.Parse(File.ReadAllText(file)).RootElement, className);
            return instances?.EnumerateArray().Select(instance => new ManagementObject(null) { properties = instance })
                ?? Enumerable.Empty<ManagementObject>();
        }

        // Values, and class and property names, match without regard to case, as in WMI.
        internal static bool Same(object value, string text)
        {
            return value != null && string.Equals((string)value, text, StringComparison.OrdinalIgnoreCase);
        }

        private static JsonElement? Find(JsonElement element, string name)
        {
            return element.EnumerateObject().Where(property => Same(property.Name, name)).Select(property => (JsonElement?)property.Value).FirstOrDefault();
        }
    }
}
