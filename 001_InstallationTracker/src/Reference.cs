using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.Web.Services.Protocols;
using System.Web.Services;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="SoftwareTracker.cfcSoapBinding", Namespace="http://api")]
public partial class SoftwareTrackerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    private System.Threading.SendOrPostCallback SetInstallTrackerOperationCompleted;

    /// <remarks/>
    public SoftwareTrackerService() {
        string urlSetting = System.Configuration.ConfigurationManager.AppSettings["SoftwareTrackerServiceUrl"];
        if ((urlSetting != null)) {
            this.Url = urlSetting;
        }
        else {
            this.Url = "https://secure.vendor.example/api/softwaretracker.cfc";
        }
    }
    
    /// <remarks/>
    public event SetInstallTrackerCompletedEventHandler SetInstallTrackerCompleted;

    /// <remarks/>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://api", ResponseNamespace="http://api")]
    [return: System.Xml.Serialization.SoapElementAttribute("SetInstallTrackerReturn")]
    public string SetInstallTracker(string key, string installPhase, string uniqueSessionID, string registeredAddress, string productUpgradedFrom, string productBeingInstalled, string name, string organization, string cyEmail, string hardwareID, string installationType, string packageType, string cyProductSnapshot, string cyProductsFound, string osName, string os) {
        object[] results = this.Invoke("SetInstallTracker", new object[] {
                    key,
                    installPhase,
                    uniqueSessionID,
                    registeredAddress,
                    productUpgradedFrom,
                    productBeingInstalled,
                    name,
                    organization,
                    cyEmail,
                    hardwareID,
                    installationType,
                    packageType,
                    cyProductSnapshot,
                    cyProductsFound,
                    osName,
                    os});
        return ((string)(results[0]));
    }
    
    /// <remarks/>
    public System.IAsyncResult BeginSetInstallTracker(string key, string installPhase, string uniqueSessionID, string registeredAddress, string productUpgradedFrom, string productBeingInstalled, string name, string organization, string cyEmail, string hardwareID, string installationType, string packageType, string cyProductSnapshot, string cyProductsFound, string osName, string os, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("SetInstallTracker", new object[] {
                    key,
                    installPhase,
                    uniqueSessionID,
                    registeredAddress,
                    productUpgradedFrom,
                    productBeingInstalled,
                    name,
                    organization,
                    cyEmail,
                    hardwareID,
                    installationType,
                    packageType,
                    cyProductSnapshot,
                    cyProductsFound,
                    osName,
                    os}, callback, asyncState);
    }
    
    /// <remarks/>
    public string EndSetInstallTracker(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string)(results[0]));
    }
    
    /// <remarks/>
    public void SetInstallTrackerAsync(string key, string installPhase, string uniqueSessionID, string registeredAddress, string productUpgradedFrom, string productBeingInstalled, string name, string organization, string cyEmail, string hardwareID, string installationType, string packageType, string cyProductSnapshot, string cyProductsFound, string osName, string os) {
        this.SetInstallTrackerAsync(key, installPhase, uniqueSessionID, registeredAddress, productUpgradedFrom, productBeingInstalled, name, organization, cyEmail, hardwareID, installationType, packageType, cyProductSnapshot, cyProductsFound, osName, os, null);
    }
    
    /// <remarks/>
    public void SetInstallTrackerAsync(string key, string installPhase, string uniqueSessionID, string registeredAddress, string productUpgradedFrom, string productBeingInstalled, string name, string organization, string cyEmail, string hardwareID, string installationType, string packageType, string cyProductSnapshot, string cyProductsFound, string osName, string os, object userState) {
        if ((this.SetInstallTrackerOperationCompleted == null)) {
            this.SetInstallTrackerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetInstallTrackerOperationCompleted);
        }
        this.InvokeAsync("SetInstallTracker", new object[] {
                    key,
                    installPhase,
                    uniqueSessionID,
                    registeredAddress,
                    productUpgradedFrom,
                    productBeingInstalled,
                    name,
                    organization,
                    cyEmail,
                    hardwareID,
                    installationType,
                    packageType,
                    cyProductSnapshot,
                    cyProductsFound,
                    osName,
                    os}, this.SetInstallTrackerOperationCompleted, userState);
    }
    
    private void OnSetInstallTrackerOperationCompleted(object arg) {
        if ((this.SetInstallTrackerCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.SetInstallTrackerCompleted(this, new SetInstallTrackerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class SetInstallTrackerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal SetInstallTrackerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <remarks/>
    public string Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((string)(this.results[0]));
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
public delegate void SetInstallTrackerCompletedEventHandler(object sender, SetInstallTrackerCompletedEventArgs e);
