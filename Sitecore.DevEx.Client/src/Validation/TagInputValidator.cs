/*
 * Checks expressions that begin with "tags:[" against the tag-list pattern and passes all others
 * down the chain.
 */
using System.Text.RegularExpressions;

namespace Sitecore.DevEx.Client.Validation
{
    public class TagInputValidator : AbstractInputValidator
    {
        /// <summary>
        /// Example: "tags:[web,core*]" matches, while "tags:[]" and "tags:[a b]" fail because at
        /// least one allowed character is required and spaces are not allowed.
        /// </summary>
        private const string _allowedTagPattern = @"^tags:\[[a-zA-Z0-9-\.\,\*\?_]+]$";
        private const string _tagPattern = @"""tags:[name,name]""";
        private const string _namePattern = @"""name(symbols, numbers, '-', '*', '?', '_', '.')""";

        public override ValidationResult Validate(string expression)
        {
            // The prefix check is case-sensitive, so "Tags:[a]" goes to the next validator.
            if (expression.StartsWith("tags:["))
            {
                bool isValid = Regex.IsMatch(expression, _allowedTagPattern);
                return new ValidationResult()
                {
                    IsValid = isValid,
                    Message = $"Tags should be matched the following pattern {_tagPattern}, where a tag name should be matched the following pattern {_namePattern}"
                };
            }

            // Non-tag input goes to the next validator; if none is set, the result is null.
            return base.Validate(expression);
        }
    }
}
