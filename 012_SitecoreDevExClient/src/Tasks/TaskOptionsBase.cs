using System;
using System.Reflection;

namespace Sitecore.DevEx.Client.Tasks
{
    /// <summary>
    /// Require and Default look up properties by name through reflection, so names must match
    /// public properties exactly.
    /// </summary>
    public abstract class TaskOptionsBase
    {
        public abstract void Validate();

        protected void Require(string nameof)
        {
            var property = GetType().GetProperty(nameof);

            if (property is null)
            {
                throw new InvalidOperationException($"Can't validate {nameof} because property didn't exist.");
            }

            var value = property.GetValue(this);

            // Strings count as missing when null, empty or whitespace; other types only when null.
            if (property.PropertyType == typeof(string))
            {
                if (string.IsNullOrWhiteSpace((string)value))
                {
                    throw new TaskValidationException($"Option {nameof} is required.");
                }
            }
            else if (value == null)
            {
                throw new TaskValidationException($"Option {nameof} is required.");
            }
        }

        protected void Default(string nameof, object value)
        {
            var property = GetType().GetProperty(nameof);

            if (property is null)
            {
                throw new InvalidOperationException($"Can't default {nameof} because property didn't exist.");
            }

            var setValue = property.GetValue(this);
            // Default also replaces a whitespace-only string, not just null.
            if (property.PropertyType == typeof(string))
            {
                if (string.IsNullOrWhiteSpace((string)setValue))
                {
                    property.SetValue(this, value);
                }
            }
            else if (setValue == null)
            {
                property.SetValue(this, value);
            }
        }
    }
}
