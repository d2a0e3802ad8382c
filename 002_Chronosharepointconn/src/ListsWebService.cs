/*
 * Wraps three SOAP operations of a SharePoint Lists service: each public method passes its
 * arguments to SoapHttpClientProtocol.Invoke under the operation's name and casts the first
 * returned element to XmlNode. The endpoint is read from the application settings when the proxy
 * is constructed, and Url can be set afterwards to reach another site.
 */
namespace Chrono_sharepoint_conn.ListsWebService {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml;
    
    
    /// <summary>
    /// Client proxy of the web reference to a SharePoint site's Lists web service (lists.asmx).
    /// </summary>
    [WebServiceBinding(Name="ListsSoap", Namespace="http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class Lists : SoapHttpClientProtocol {
        
        public Lists() {
            // A missing setting leaves Url empty, and then each call fails when Invoke tries to
            // send.
            this.Url = global::Chrono_sharepoint_conn.Properties.Settings.Default.Chrono_sharepoint_conn_listService_Lists;
        }
        
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetListCollection", RequestNamespace="http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace="http://schemas.microsoft.com/sharepoint/soap/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlNode GetListCollection() {
            // With no arguments, the request carries only the empty wrapper element, and the reply
            // holds one entry per list.
            object[] results = this.Invoke("GetListCollection", new object[0]);
            // Invoke returns the result first and any out values after it, so index 0 is the
            // result XML; a SOAP fault is thrown by Invoke as a SoapException instead.
            return ((XmlNode)(results[0]));
        }
        
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetList", RequestNamespace="http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace="http://schemas.microsoft.com/sharepoint/soap/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlNode GetList(string listName) {
            object[] results = this.Invoke("GetList", new object[] {
                        listName});
            return ((XmlNode)(results[0]));
        }
        
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/UpdateListItems", RequestNamespace="http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace="http://schemas.microsoft.com/sharepoint/soap/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlNode UpdateListItems(string listName, XmlNode updates) {
            // updates is sent as the XML of a Batch element whose Method children each describe
            // one change; the reply holds one Result per method, each with its own ErrorCode.
            object[] results = this.Invoke("UpdateListItems", new object[] {
                        listName,
                        updates});
            return ((XmlNode)(results[0]));
        }
    }
}
