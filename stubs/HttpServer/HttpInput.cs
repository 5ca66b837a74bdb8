// Stands in for the embedded HTTP server library (namespace HttpServer): IHttpInput and HttpInputItem.
using System;
using System.Collections;
using System.Collections.Generic;

namespace HttpServer
{
    /// <summary>Request parameters; names match without regard to case.</summary>
    public interface IHttpInput : IEnumerable<HttpInputItem>
    {
        bool Contains(string name);
        /// <summary>The named parameter; a missing name gives an item whose Value is null.</summary>
        HttpInputItem this[string name] { get; }
    }

    public class HttpInputItem
    {
        public HttpInputItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    internal class HttpInput : IHttpInput
    {
        private readonly List<HttpInputItem> _items = new List<HttpInputItem>();

        /// <summary>Splits "a=1&amp;b=2" into URL-decoded items.</summary>
        public static HttpInput Parse(string paramString)
        {
            var input = new HttpInput();
            foreach (string pair in paramString.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                // Names such as a[b] stay one flat name here, whereas the library splits them into
                // nested items.
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                input._items.Add(new HttpInputItem(Decode(name), Decode(value)));
            }
            return input;
        }

        /// <summary>URL-decodes '+' and %XX.</summary>
        internal static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        public bool Contains(string name)
        {
            return _items.Exists(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public HttpInputItem this[string name]
        {
            get
            {
                return _items.Find(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)) ?? new HttpInputItem(name, null);
            }
        }

        public IEnumerator<HttpInputItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
