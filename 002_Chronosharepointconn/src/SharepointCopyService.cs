/*
 * Holds the client proxy and XML-serialised types for the Copy service's CopyIntoItems call, which
 * uploads one byte array to one or more destination URLs together with field values. CopyIntoItems
 * sends four inputs through Invoke and unpacks two outputs: a uint result and one CopyResult per
 * destination. Success or failure for each URL is reported in its CopyResult.
 */
namespace Chrono_sharepoint_conn.SharepointCopyService {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Client proxy of the web reference to a SharePoint site's Copy web service (copy.asmx).
    /// </summary>
    [WebServiceBinding(Name="CopySoap", Namespace="http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class Copy : SoapHttpClientProtocol {
        
        public Copy() {
            this.Url = global::Chrono_sharepoint_conn.Properties.Settings.Default.Chrono_sharepoint_conn_SharepointCopyService_Copy;
        }
        
        /// <summary>
        /// Stream travels as base64 text, so the whole file is held in memory and grows by about a
        /// third on the wire; IsNullable=false makes null array entries be left out rather than
        /// sent as nil elements.
        /// </summary>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/CopyIntoItems", RequestNamespace="http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace="http://schemas.microsoft.com/sharepoint/soap/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public uint CopyIntoItems(string SourceUrl, [XmlArrayItem(IsNullable=false)] string[] DestinationUrls, [XmlArrayItem(IsNullable=false)] FieldInformation[] Fields, [XmlElement(DataType="base64Binary")] byte[] Stream, out CopyResult[] Results) {
            object[] results = this.Invoke("CopyIntoItems", new object[] {
                        SourceUrl,
                        DestinationUrls,
                        Fields,
                        Stream});
            // Invoke puts the return value at index 0 and the out parameters after it in
            // declaration order, so the per-destination results are at index 1.
            Results = ((CopyResult[])(results[1]));
            return ((uint)(results[0]));
        }
    }
    
    [XmlType(Namespace="http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class FieldInformation {
        
        /// <summary>
        /// Serialised as an attribute holding the enum member's name, for example Type="DateTime".
        /// </summary>
        [XmlAttribute()]
        public FieldType Type { get; set; }
        
        [XmlAttribute()]
        public string DisplayName { get; set; }
        
        [XmlAttribute()]
        public string Value { get; set; }
    }
    
    /// <summary>
    /// The member names are the values written to and read from the XML, so renaming one changes
    /// the request; an unknown value in a response makes deserialisation throw.
    /// </summary>
    [XmlType(Namespace="http://schemas.microsoft.com/sharepoint/soap/")]
    public enum FieldType {
        Invalid,
        Integer,
        Text,
        Note,
        DateTime,
        Choice,
        Boolean,
        Number,
        Currency,
        MultiChoice,
        File,
        User,
    }
    
    [XmlType(Namespace="http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class CopyResult {
        
        [XmlAttribute()]
        public CopyErrorCode ErrorCode { get; set; }
        
        /// <summary>
        /// Null when the attribute is absent; on failure it gives the reason for that destination.
        /// </summary>
        [XmlAttribute()]
        public string ErrorMessage { get; set; }
    }
    
    [XmlType(Namespace="http://schemas.microsoft.com/sharepoint/soap/")]
    public enum CopyErrorCode {
        Success,
        DestinationInvalid,
        DestinationMWS,
        SourceInvalid,
        DestinationCheckedOut,
        InvalidUrl,
        Unknown,
    }
}
