// Stand-in for Windows' WMI: these machines have none, and Mono's System.Management throws
// NotImplementedException. Built as System.Management with the framework's type shapes, it is
// loaded in place of Mono's when its folder is in MONO_PATH. It answers WQL queries of the form
// "SELECT ... FROM Class [WHERE Prop = 'value' AND Prop IS NOT NULL ...]" from the XML file named
// by the WMI_DATA environment variable: each element named as the class is one instance, and its
// attributes are its properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex QueryPattern = new Regex(@"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex EqualsPattern = new Regex(@"^(\w+)\s*=\s*'([^']*)'$");
        private static readonly Regex NotNullPattern = new Regex(@"^(\w+)\s+IS\s+NOT\s+NULL$", RegexOptions.IgnoreCase);
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        /// <summary>
        /// Reads WMI_DATA at each call: no variable or no file gives no instances, a file that is
        /// not valid XML throws as a failing WMI would.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match query = QueryPattern.Match(_query);
            if (!query.Success)
            {
                throw new ArgumentException("Invalid query: " + _query);
            }
            string[] conditions = query.Groups[2].Success
                ? Regex.Split(query.Groups[2].Value.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase)
                : new string[0];

            List<ManagementBaseObject> found = new List<ManagementBaseObject>();
            string path = Environment.GetEnvironmentVariable("WMI_DATA");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new ManagementObjectCollection(found);
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement element in doc.GetElementsByTagName("*"))
            {
                if (!string.Equals(element.LocalName, query.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    properties[attribute.LocalName] = attribute.Value;
                }
                if (Meets(properties, conditions))
                {
                    found.Add(new ManagementBaseObject(properties));
                }
            }
            return new ManagementObjectCollection(found);
        }

        private static bool Meets(Dictionary<string, string> properties, string[] conditions)
        {
            foreach (string condition in conditions)
            {
                string value;
                Match equals = EqualsPattern.Match(condition);
                Match notNull = NotNullPattern.Match(condition);
                if (equals.Success)
                {
                    if (!properties.TryGetValue(equals.Groups[1].Value, out value) ||
                        !string.Equals(value, equals.Groups[2].Value, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                else if (notNull.Success)
                {
                    if (!properties.ContainsKey(notNull.Groups[1].Value))
                    {
                        return false;
                    }
                }
                else
                {
                    throw new ArgumentException("Invalid query condition: " + condition);
                }
            }
            return true;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> _items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items)
        {
            _items = items;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(_items);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementBaseObject> _items;
            private int _index = -1;

            internal ManagementObjectEnumerator(List<ManagementBaseObject> items)
            {
                _items = items;
            }

            public ManagementBaseObject Current
            {
                get { return _items[_index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                _index++;
                return _index < _items.Count;
            }

            public void Reset()
            {
                _index = -1;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, string> _properties;

        internal ManagementBaseObject(Dictionary<string, string> properties)
        {
            _properties = properties;
        }

        /// <summary>A property the instance does not have reads as null.</summary>
        public object this[string propertyName]
        {
            get
            {
                string value;
                return _properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }
}
