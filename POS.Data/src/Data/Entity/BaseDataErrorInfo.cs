using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace POS.Data.Entity
{
    /// <summary>
    /// Checks each property with its validation attributes (POS.Data.Attributes).
    /// </summary>
    public class BaseDataErrorInfo : IDataErrorInfo
    {
        /// <summary>
        /// The error of every property that fails its check, by property name.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> Errors
        {
            get
            {
                return GetType().GetProperties()
                    .Where(p => p.IsDefined(typeof(ValidationAttribute), true))
                    .Select(p => new { p.Name, Error = this[p.Name] })
                    .Where(e => e.Error != null)
                    .ToDictionary(e => e.Name, e => e.Error);
            }
        }

        [JsonIgnore]
        public string Error => string.Join("\r\n", Errors.Values);

        /// <summary>
        /// The first error of the property, or null when it passes.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var property = GetType().GetProperty(columnName);
                if (property == null || !property.IsDefined(typeof(ValidationAttribute), true)) return null;
                var results = new List<ValidationResult>();
                var context = new ValidationContext(this) { MemberName = columnName };
                Validator.TryValidateProperty(property.GetValue(this), context, results);
                return results.FirstOrDefault()?.ErrorMessage;
            }
        }
    }
}
