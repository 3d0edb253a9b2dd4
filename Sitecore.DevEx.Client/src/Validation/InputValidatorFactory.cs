/*
 * Builds the default validator chain: expressions starting with "tags:[" are checked by the tag
 * validator, and all others fall through to the module validator.
 */
namespace Sitecore.DevEx.Client.Validation
{
    public class InputValidatorFactory : IInputValidatorFactory
    {
        public AbstractInputValidator GetValidator()
        {
            var tagInputValidator = new TagInputValidator();
            tagInputValidator.SetNext(new ModuleInputValidator());

            return tagInputValidator;
        }
    }
}
