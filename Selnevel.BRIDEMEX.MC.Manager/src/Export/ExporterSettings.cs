/*
 * Holds the column layout for exporting T: an ordered list of header titles, each tied either to a
 * typed selector-and-formatter delegate or to a reflection path plus an object formatter. Fields
 * turns one item into a row of strings in header order. Add rejects null and duplicate titles, so
 * each title appears once, and Remove, Clear and CopyTo keep the header list and the three
 * dictionaries in step. Enumerating yields the titles, which together with Add lets the class be
 * filled with collection-initializer syntax.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.Export
{
    public class ExporterSettings<T> : System.Collections.IEnumerable
    {
        public List<String> Headers { get; } = new List<String>();

        /// <summary>
        /// Reflection path per title for columns added through the string overload of Add; Fields
        /// resolves it with Reflection.GetValue.
        /// </summary>
        readonly IDictionary<String, string> Selectors = new Dictionary<String, string>();
        readonly IDictionary<String, Func<object, string>> Formatters = new Dictionary<String, Func<object, string>>();
        /// <summary>
        /// Typed delegates that already combine selection and formatting, filled by the generic
        /// overload of Add.
        /// </summary>
        readonly IDictionary<String, Func<T, string>> FormattedSelectors = new Dictionary<String, Func<T, string>>();

        public System.Collections.IEnumerator GetEnumerator()
        {
            return Headers.GetEnumerator();
        }

        public List<string> Fields(T t)
        {
            // A title in FormattedSelectors wins; otherwise the title must be in both Selectors
            // and Formatters, which the string overload of Add guarantees by filling both.
            return Headers.Select(title =>
                FormattedSelectors.ContainsKey(title) ? FormattedSelectors[title](t) :
                 Formatters[title](Reflection.GetValue(t, Selectors[title]))
            ).ToList();
        }

        public bool Add<TKEY>(String Title, Func<T, TKEY> Selector, Func<TKEY, String> Formatter = null)
        {
            if (Title == null || Selector == null || Headers.Contains(Title))
                return false;
            Headers.Add(Title);
            // Without a formatter, a null selected value gives a null cell string instead of
            // throwing.
            if (Formatter == null)
                FormattedSelectors[Title] = (t => Selector(t)?.ToString());
            else
                FormattedSelectors[Title] = (t => Formatter(Selector(t)));
            return true;
        }

        public bool Add(string Title, string Selector, Func<object, String> Formatter = null)
        {
            // A blank or whitespace-only selector is rejected, because it cannot name a value to
            // read.
            if (Title == null || string.IsNullOrWhiteSpace(Selector) || Headers.Contains(Title))
                return false;
            Headers.Add(Title);
            Selectors[Title] = Selector;
            if (Formatter == null)
                Formatters[Title] = (t => t?.ToString());
            else
                Formatters[Title] = Formatter;
            return true;
        }

        public TES CopyTo<TES>(TES settings) where TES : ExporterSettings<T>
        {
            if (settings != null)
            {
                // Clearing first makes the target an exact copy, and stops the dictionary Add
                // calls below from throwing on titles already present.
                settings.Clear();
                settings.Headers.AddRange(Headers);
                Selectors.ToList().ForEach(kv => settings.Selectors.Add(kv));
                Formatters.ToList().ForEach(kv => settings.Formatters.Add(kv));
                // The delegates themselves are shared by reference between both settings objects,
                // not cloned.
                FormattedSelectors.ToList().ForEach(kv => settings.FormattedSelectors.Add(kv));
            }
            // Returns the same object it was given, so a null target gives back null.
            return settings;
        }

        public void Remove(string Title)
        {
            if (Title != null)
            {
                // An unknown title is a no-op in all four collections.
                Headers.Remove(Title);
                Selectors.Remove(Title);
                Formatters.Remove(Title);
                FormattedSelectors.Remove(Title);
            }
        }

        public void Clear()
        {
            Headers.Clear();
            Selectors.Clear();
            Formatters.Clear();
            FormattedSelectors.Clear();
        }
    }
}
