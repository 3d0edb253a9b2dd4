/*
 * Supplies an AbstractInputValidator for callers that need to validate input.
 */
namespace Sitecore.DevEx.Client.Validation
{
    public interface IInputValidatorFactory
    {
        AbstractInputValidator GetValidator();
    }
}
