/*
 * Validates a string expression into a ValidationResult, and SetNext takes another validator.
 */
namespace Sitecore.DevEx.Client.Validation
{
    public interface IInputValidator
    {
        ValidationResult Validate(string expression);

        IInputValidator SetNext(IInputValidator validator);
    }
}
