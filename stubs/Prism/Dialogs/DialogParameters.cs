// Stand-in for Prism (Prism.Services.Dialogs.DialogParameters), written for the POS program.
using System.Collections;
using System.Collections.Generic;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Dialog parameters kept in a dictionary. Enumerable with an Add method, so a collection
    /// initializer works: new DialogParameters { { "title", "..." }, { "dish", dish } }.
    /// </summary>
    public class DialogParameters : IDialogParameters, IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Adds a value under key; a key may be added once.
        /// </summary>
        public void Add(string key, object value) => values.Add(key, value);

        public T GetValue<T>(string key) =>
            values.TryGetValue(key, out var value) ? ValueConverter.To<T>(value) : default;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
