/*
 * WCF message contracts for the product-info SOAP service, one request and one response class per
 * operation. With IsWrapped true, the body is wrapped in an element named WrapperName in the given
 * namespace.
 */
using System.ServiceModel;

namespace SYMENIA.VSIX.Hedgehog
{
    // Message contracts of IProductInfoSoap; the present code sends none of them, so they carry no members yet.
    [MessageContract(IsWrapped = true, WrapperName = "CheckVersion", WrapperNamespace = "http://www.productinfo.example/Services")]
    public class CheckVersionRequest
    {
    }

    /// <summary>
    /// A response wrapper is the operation name plus "Response", in the same namespace as its
    /// request.
    /// </summary>
    [MessageContract(IsWrapped = true, WrapperName = "CheckVersionResponse", WrapperNamespace = "http://www.productinfo.example/Services")]
    public class CheckVersionResponse
    {
    }

    /// <summary>
    /// License validation has two operations, a single one here and a multi one below, each with
    /// its own wrapper element names.
    /// </summary>
    [MessageContract(IsWrapped = true, WrapperName = "ValidateLicense", WrapperNamespace = "http://www.productinfo.example/Services")]
    public class ValidateLicenseRequest
    {
    }

    [MessageContract(IsWrapped = true, WrapperName = "ValidateLicenseResponse", WrapperNamespace = "http://www.productinfo.example/Services")]
    public class ValidateLicenseResponse
    {
    }

    [MessageContract(IsWrapped = true, WrapperName = "ValidateMultiLicense", WrapperNamespace = "http://www.productinfo.example/Services")]
    public class ValidateMultiLicenseRequest
    {
    }

    [MessageContract(IsWrapped = true, WrapperName = "ValidateMultiLicenseResponse", WrapperNamespace = "http://www.productinfo.example/Services")]
    public class ValidateMultiLicenseResponse
    {
    }

    /// <summary>
    /// LogMessages has its own request and response wrappers.
    /// </summary>
    [MessageContract(IsWrapped = true, WrapperName = "LogMessages", WrapperNamespace = "http://www.productinfo.example/Services")]
    public class LogMessagesRequest
    {
    }

    [MessageContract(IsWrapped = true, WrapperName = "LogMessagesResponse", WrapperNamespace = "http://www.productinfo.example/Services")]
    public class LogMessagesResponse
    {
    }

    /// <summary>
    /// Telemetry storage follows the same request and response naming.
    /// </summary>
    [MessageContract(IsWrapped = true, WrapperName = "StoreProductTelemetry", WrapperNamespace = "http://www.productinfo.example/Services")]
    public class StoreProductTelemetryRequest
    {
    }

    [MessageContract(IsWrapped = true, WrapperName = "StoreProductTelemetryResponse", WrapperNamespace = "http://www.productinfo.example/Services")]
    public class StoreProductTelemetryResponse
    {
    }
}
