// The data and message contracts of the maker's sign-in and licence service (ICustomersService, Reference.cs and
// CustomersServiceClient.cs). Only the members the clients name are declared; whatever else the service sends is kept in ExtensionData.
namespace ConfigurationTool.SecureService {
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [DataContract(Name="Customer", Namespace="http://schemas.datacontract.org/2004/07/Customers")]
    public partial class Customer : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="Subscription", Namespace="http://schemas.datacontract.org/2004/07/Customers")]
    public partial class Subscription : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="Order", Namespace="http://schemas.datacontract.org/2004/07/Customers")]
    public partial class Order : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="Payment", Namespace="http://schemas.datacontract.org/2004/07/Customers")]
    public partial class Payment : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="OrderPrice", Namespace="http://schemas.datacontract.org/2004/07/Customers")]
    public partial class OrderPrice : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="AuthInfo", Namespace="http://schemas.datacontract.org/2004/07/Customers")]
    public partial class AuthInfo : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    public partial class ValidationFault : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="RegistrationFault", Namespace="http://schemas.datacontract.org/2004/07/SiteDataServiceLibrary")]
    public partial class RegistrationFault : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="LicenseAuthorozationFault", Namespace="http://schemas.datacontract.org/2004/07/SiteDataServiceLibrary")]
    public partial class LicenseAuthorozationFault : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [MessageContract(WrapperName="VerifyResetPasswordCode", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class VerifyResetPasswordCodeRequest {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)]
        public string code;
    }

    [MessageContract(WrapperName="VerifyResetPasswordCodeResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class VerifyResetPasswordCodeResponse {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)]
        public bool VerifyResetPasswordCodeResult;

        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)]
        public string errorMsg;
    }

    [MessageContract(WrapperName="ResetPasswordByCode", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class ResetPasswordByCodeRequest {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)]
        public string code;

        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)]
        public string newPassword;
    }

    [MessageContract(WrapperName="ResetPasswordByCodeResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class ResetPasswordByCodeResponse {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)]
        public bool ResetPasswordByCodeResult;

        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)]
        public string errorMsg;
    }

    [MessageContract(WrapperName="PasswordRestore", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class PasswordRestoreRequest {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)]
        public string email;

        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)]
        public string err;
    }

    [MessageContract(WrapperName="PasswordRestoreResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class PasswordRestoreResponse {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)]
        public bool PasswordRestoreResult;

        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)]
        public string err;
    }

    [MessageContract(WrapperName="ResendActivationCode", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class ResendActivationCodeRequest {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)]
        public string email;

        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)]
        public string err;
    }

    [MessageContract(WrapperName="ResendActivationCodeResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class ResendActivationCodeResponse {
        [MessageBodyMember(Namespace="http://tempuri.org/", Order=0)]
        public bool ResendActivationCodeResult;

        [MessageBodyMember(Namespace="http://tempuri.org/", Order=1)]
        public string err;
    }
}
