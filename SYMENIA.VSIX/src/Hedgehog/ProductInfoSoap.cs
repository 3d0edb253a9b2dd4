using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace SYMENIA.VSIX.Hedgehog
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.productinfo.example/Services", ConfigurationName="Hedgehog.ProductInfoSoap")]
	public interface ProductInfoSoap
	{
		[System.ServiceModel.OperationContractAttribute(Action="http://www.productinfo.example/Services/CheckVersion", ReplyAction="*")]
		CheckVersionResponse CheckVersion(CheckVersionRequest request);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://www.productinfo.example/Services/CheckVersion", ReplyAction="*")]
		System.Threading.Tasks.Task<CheckVersionResponse> CheckVersionAsync(CheckVersionRequest request);

		[System.ServiceModel.OperationContractAttribute(Action="http://www.productinfo.example/Services/ValidateLicense", ReplyAction="*")]
		ValidateLicenseResponse ValidateLicense(ValidateLicenseRequest request);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://www.productinfo.example/Services/ValidateLicense", ReplyAction="*")]
		System.Threading.Tasks.Task<ValidateLicenseResponse> ValidateLicenseAsync(ValidateLicenseRequest request);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://www.productinfo.example/Services/ValidateMultiLicense", ReplyAction="*")]
		ValidateMultiLicenseResponse ValidateMultiLicense(ValidateMultiLicenseRequest request);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://www.productinfo.example/Services/ValidateMultiLicense", ReplyAction="*")]
		System.Threading.Tasks.Task<ValidateMultiLicenseResponse> ValidateMultiLicenseAsync(ValidateMultiLicenseRequest request);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://www.productinfo.example/Services/LogMessages", ReplyAction="*")]
		LogMessagesResponse LogMessages(LogMessagesRequest request);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://www.productinfo.example/Services/LogMessages", ReplyAction="*")]
		System.Threading.Tasks.Task<LogMessagesResponse> LogMessagesAsync(LogMessagesRequest request);

		[System.ServiceModel.OperationContractAttribute(Action="http://www.productinfo.example/Services/StoreProductTelemetry", ReplyAction="*")]
		StoreProductTelemetryResponse StoreProductTelemetry(StoreProductTelemetryRequest request);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://www.productinfo.example/Services/StoreProductTelemetry", ReplyAction="*")]
		System.Threading.Tasks.Task<StoreProductTelemetryResponse> StoreProductTelemetryAsync(StoreProductTelemetryRequest request);
	}
}
