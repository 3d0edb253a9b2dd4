/*
 * Base for task option classes. Subclasses implement Validate using Require and Default, which
 * find a public property by name through reflection and check or fill it. Strings count as missing
 * when null, empty or whitespace; other types count as missing only when null, so a non-nullable
 * bool, even false, always counts as set.
 */
using System;
using System.Reflection;

namespace Sitecore.DevEx.Client.Tasks
{
    public abstract class TaskOptionsBase
    {
        public abstract void Validate();

        protected void Require(string propertyName)
        {
            // GetType() returns the runtime subclass, so properties declared there are found. A
            // misspelled name fails with InvalidOperationException rather than a validation error.
            var property = GetType().GetProperty(propertyName);

            if (property is null)
            {
                throw new InvalidOperationException($"Can't validate {propertyName} because property didn't exist.");
            }

            var value = property.GetValue(this);

            if (property.PropertyType == typeof(string))
            {
                if (string.IsNullOrWhiteSpace((string)value))
                {
                    throw new TaskValidationException($"Option {propertyName} is required.");
                }
            }
            else if (value == null)
            {
                throw new TaskValidationException($"Option {propertyName} is required.");
            }
        }

        protected void Default(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);

            if (property is null)
            {
                throw new InvalidOperationException($"Can't default {propertyName} because property didn't exist.");
            }

            var currentValue = property.GetValue(this);
            if (property.PropertyType == typeof(string))
            {
                if (string.IsNullOrWhiteSpace((string)currentValue))
                {
                    // The value is set as given; a value of the wrong type makes SetValue throw an
                    // ArgumentException.
                    property.SetValue(this, value);
                }
            }
            else if (currentValue == null)
            {
                property.SetValue(this, value);
            }
        }
    }
}
