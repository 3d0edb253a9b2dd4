/*
 * Accepts one or more letters, digits and the characters _ . - ? * $ { } ( ), and never passes the
 * expression on to a next validator.
 */
using System.Text.RegularExpressions;

namespace Sitecore.DevEx.Client.Validation
{
    public class ModuleInputValidator : AbstractInputValidator
    {
        private const string _allowedModulePattern = @"^[A-Za-z0-9_\.\-\?*\$\{\}\(\)]+$";
        private const string _namePattern = @"""name(symbols, numbers, '-', '*', '?', '_', '.')""";

        public override ValidationResult Validate(string expression)
        {
            // An empty string fails because the pattern needs at least one character; a null
            // expression makes Regex.IsMatch throw.
            bool isValid = Regex.IsMatch(expression, _allowedModulePattern);
            return new ValidationResult
            {
                IsValid = isValid,
                Message = "Module name should be matched match the following pattern \"name(symbols, numbers, '-', '*', '?', '_', '.')\"."
            };
        }
    }
}
