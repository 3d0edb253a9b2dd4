/*
 * Outcome of one expression check; Message holds the pattern hint and is set whether or not the
 * check passed.
 */
namespace Sitecore.DevEx.Client.Validation
{
    public class ValidationResult
    {
        public bool IsValid { get; set; }
        public string Message { get; set; }
    }
}
