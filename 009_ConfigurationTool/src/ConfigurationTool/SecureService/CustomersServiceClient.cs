namespace ConfigurationTool.SecureService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CustomersServiceClient : System.ServiceModel.ClientBase<ICustomersService>, ICustomersService {
        
        public CustomersServiceClient() {
        }
        
        public CustomersServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CustomersServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CustomersServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CustomersServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void ValidateUser() {
            base.Channel.ValidateUser();
        }
        
        public System.Threading.Tasks.Task ValidateUserAsync() {
            return base.Channel.ValidateUserAsync();
        }
        
        public bool CheckEmailExists(string value) {
            return base.Channel.CheckEmailExists(value);
        }
        
        public System.Threading.Tasks.Task<bool> CheckEmailExistsAsync(string value) {
            return base.Channel.CheckEmailExistsAsync(value);
        }
        
        public bool CheckUsernameExists(string value) {
            return base.Channel.CheckUsernameExists(value);
        }
        
        public System.Threading.Tasks.Task<bool> CheckUsernameExistsAsync(string value) {
            return base.Channel.CheckUsernameExistsAsync(value);
        }
        
        public bool Activate(string code) {
            return base.Channel.Activate(code);
        }
        
        public System.Threading.Tasks.Task<bool> ActivateAsync(string code) {
            return base.Channel.ActivateAsync(code);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VerifyResetPasswordCodeResponse ICustomersService.VerifyResetPasswordCode(VerifyResetPasswordCodeRequest request) {
            return base.Channel.VerifyResetPasswordCode(request);
        }
        
        public bool VerifyResetPasswordCode(string code, out string errorMsg) {
            VerifyResetPasswordCodeRequest inValue = new VerifyResetPasswordCodeRequest();
            inValue.code = code;
            VerifyResetPasswordCodeResponse retVal = ((ICustomersService)(this)).VerifyResetPasswordCode(inValue);
            errorMsg = retVal.errorMsg;
            return retVal.VerifyResetPasswordCodeResult;
        }
        
        public System.Threading.Tasks.Task<VerifyResetPasswordCodeResponse> VerifyResetPasswordCodeAsync(VerifyResetPasswordCodeRequest request) {
            return base.Channel.VerifyResetPasswordCodeAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ResetPasswordByCodeResponse ICustomersService.ResetPasswordByCode(ResetPasswordByCodeRequest request) {
            return base.Channel.ResetPasswordByCode(request);
        }
        
        public bool ResetPasswordByCode(string code, string newPassword, out string errorMsg) {
            ResetPasswordByCodeRequest inValue = new ResetPasswordByCodeRequest();
            inValue.code = code;
            inValue.newPassword = newPassword;
            ResetPasswordByCodeResponse retVal = ((ICustomersService)(this)).ResetPasswordByCode(inValue);
            errorMsg = retVal.errorMsg;
            return retVal.ResetPasswordByCodeResult;
        }
        
        public System.Threading.Tasks.Task<ResetPasswordByCodeResponse> ResetPasswordByCodeAsync(ResetPasswordByCodeRequest request) {
            return base.Channel.ResetPasswordByCodeAsync(request);
        }
        
        public byte[] AuthorizeId(string hardwareId) {
            return base.Channel.AuthorizeId(hardwareId);
        }
        
        public System.Threading.Tasks.Task<byte[]> AuthorizeIdAsync(string hardwareId) {
            return base.Channel.AuthorizeIdAsync(hardwareId);
        }
        
        public Subscription GetSubscription() {
            return base.Channel.GetSubscription();
        }
        
        public System.Threading.Tasks.Task<Subscription> GetSubscriptionAsync() {
            return base.Channel.GetSubscriptionAsync();
        }
        
        public Order[] GetOrders() {
            return base.Channel.GetOrders();
        }
        
        public System.Threading.Tasks.Task<Order[]> GetOrdersAsync() {
            return base.Channel.GetOrdersAsync();
        }
        
        public Payment[] GetPayments() {
            return base.Channel.GetPayments();
        }
        
        public System.Threading.Tasks.Task<Payment[]> GetPaymentsAsync() {
            return base.Channel.GetPaymentsAsync();
        }
        
        public OrderPrice GetOrderPriceForCurrentUser(uint ammount, ProductCodes product) {
            return base.Channel.GetOrderPriceForCurrentUser(ammount, product);
        }
        
        public System.Threading.Tasks.Task<OrderPrice> GetOrderPriceForCurrentUserAsync(uint ammount, ProductCodes product) {
            return base.Channel.GetOrderPriceForCurrentUserAsync(ammount, product);
        }
        
        public long CreateOrder(uint ammount, ProductCodes product, string parameters) {
            return base.Channel.CreateOrder(ammount, product, parameters);
        }
        
        public System.Threading.Tasks.Task<long> CreateOrderAsync(uint ammount, ProductCodes product, string parameters) {
            return base.Channel.CreateOrderAsync(ammount, product, parameters);
        }
        
        public bool EditPassword(AuthInfo oldInfo, string newpwd) {
            return base.Channel.EditPassword(oldInfo, newpwd);
        }
        
        public System.Threading.Tasks.Task<bool> EditPasswordAsync(AuthInfo oldInfo, string newpwd) {
            return base.Channel.EditPasswordAsync(oldInfo, newpwd);
        }
        
        public bool EditCustomerProfile(Customer value) {
            return base.Channel.EditCustomerProfile(value);
        }
        
        public System.Threading.Tasks.Task<bool> EditCustomerProfileAsync(Customer value) {
            return base.Channel.EditCustomerProfileAsync(value);
        }
        
        public Customer GetCustomerProfile() {
            return base.Channel.GetCustomerProfile();
        }
        
        public System.Threading.Tasks.Task<Customer> GetCustomerProfileAsync() {
            return base.Channel.GetCustomerProfileAsync();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PasswordRestoreResponse ICustomersService.PasswordRestore(PasswordRestoreRequest request) {
            return base.Channel.PasswordRestore(request);
        }
        
        public bool PasswordRestore(string email, ref string err) {
            PasswordRestoreRequest inValue = new PasswordRestoreRequest();
            inValue.email = email;
            inValue.err = err;
            PasswordRestoreResponse retVal = ((ICustomersService)(this)).PasswordRestore(inValue);
            err = retVal.err;
            return retVal.PasswordRestoreResult;
        }
        
        public System.Threading.Tasks.Task<PasswordRestoreResponse> PasswordRestoreAsync(PasswordRestoreRequest request) {
            return base.Channel.PasswordRestoreAsync(request);
        }
        
        public bool RegisterCustomer(Customer value) {
            return base.Channel.RegisterCustomer(value);
        }
        
        public System.Threading.Tasks.Task<bool> RegisterCustomerAsync(Customer value) {
            return base.Channel.RegisterCustomerAsync(value);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ResendActivationCodeResponse ICustomersService.ResendActivationCode(ResendActivationCodeRequest request) {
            return base.Channel.ResendActivationCode(request);
        }
        
        public bool ResendActivationCode(string email, ref string err) {
            ResendActivationCodeRequest inValue = new ResendActivationCodeRequest();
            inValue.email = email;
            inValue.err = err;
            ResendActivationCodeResponse retVal = ((ICustomersService)(this)).ResendActivationCode(inValue);
            err = retVal.err;
            return retVal.ResendActivationCodeResult;
        }
        
        public System.Threading.Tasks.Task<ResendActivationCodeResponse> ResendActivationCodeAsync(ResendActivationCodeRequest request) {
            return base.Channel.ResendActivationCodeAsync(request);
        }
        
        public bool UnregisterCustomer() {
            return base.Channel.UnregisterCustomer();
        }
        
        public System.Threading.Tasks.Task<bool> UnregisterCustomerAsync() {
            return base.Channel.UnregisterCustomerAsync();
        }
        
        public bool ResetHardwareId() {
            return base.Channel.ResetHardwareId();
        }
        
        public System.Threading.Tasks.Task<bool> ResetHardwareIdAsync() {
            return base.Channel.ResetHardwareIdAsync();
        }
    }
}
