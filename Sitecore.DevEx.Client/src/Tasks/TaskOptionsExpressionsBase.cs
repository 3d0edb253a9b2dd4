/*
 * Adds Include and Exclude expression lists to task options and checks every expression against a
 * validator chain after the subclass's own ValidateOptions. Validate is sealed, so subclasses put
 * their checks in ValidateOptions and cannot skip the expression checks.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Sitecore.DevEx.Client.Validation;

namespace Sitecore.DevEx.Client.Tasks
{
    public abstract class TaskOptionsExpressionsBase : TaskOptionsBase
    {
        private readonly AbstractInputValidator _inputValidator;

        public TaskOptionsExpressionsBase(IInputValidatorFactory factory = null)
        {
            // The chain is built once per options instance; without a factory, the default
            // tag-then-module chain is used.
            _inputValidator = (factory ?? new InputValidatorFactory()).GetValidator();
        }

        [ExcludeFromCodeCoverage]
        public List<string> Include { get; set; }
        [ExcludeFromCodeCoverage]
        public List<string> Exclude { get; set; }

        public sealed override void Validate()
        {
            ValidateOptions();
            ValidateExpressions(Include, nameof(Include));
            ValidateExpressions(Exclude, nameof(Exclude));
        }

        public abstract void ValidateOptions();

        private void ValidateExpressions(IEnumerable<string> expressions, string option)
        {
            // Null or empty lists pass without consulting the validator.
            if (expressions == null || !expressions.Any())
            {
                return;
            }

            // ToList validates every expression rather than stopping at the first failure, so all
            // failure messages can be reported together.
            var validationResults = expressions.Select(e => _inputValidator.Validate(e)).ToList();

            if (validationResults.Any(v => !v.IsValid))
            {
                // Messages of the failing expressions are joined with no separator between them.
                var messages = string.Concat(validationResults.Where(vr => !vr.IsValid).Select(r => r.Message));
                throw new TaskValidationException($"Option {option} should be fitted the following patterns: {messages}");
            }
        }

        protected new void Require(string propertyName)
        {
            base.Require(propertyName);
        }

        protected new void Default(string propertyName, object value)
        {
            base.Default(propertyName, value);
        }
    }
}
