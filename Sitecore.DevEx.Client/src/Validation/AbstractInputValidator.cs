/*
 * Base of a chain of validators: each validator either handles an expression itself or passes it
 * to the next one set with SetNext.
 */
namespace Sitecore.DevEx.Client.Validation
{
    public abstract class AbstractInputValidator : IInputValidator
    {
        private IInputValidator _nextHandler;

        /// <summary>
        /// Returns the handler passed in, so links can be chained as a.SetNext(b).SetNext(c).
        /// </summary>
        public IInputValidator SetNext(IInputValidator handler)
        {
            _nextHandler = handler;
            return handler;
        }

        public virtual ValidationResult Validate(string expression)
        {
            if (_nextHandler != null)
            {
                return _nextHandler.Validate(expression);
            }

            // The end of the chain returns null, not a result object.
            return null;
        }
    }
}
