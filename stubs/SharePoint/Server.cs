// Stand-in for a SharePoint site, for running Chrono_sharepoint_conn where no SharePoint server
// can be had. It is not SharePoint: over HTTP on 127.0.0.1 it answers only the SOAP calls that the
// program makes, GetListCollection, GetList and UpdateListItems (new folders) of
// _vti_bin/lists.asmx and CopyIntoItems of _vti_bin/copy.asmx. The lists and their fields come
// from lists.xml beside it; each list's folders and files are kept under the data folder.
// usage: SharePoint.exe [port] [data folder]
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace SharePointStandIn
{
    class Server
    {
        const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        const string SharePointNamespace = "http://schemas.microsoft.com/sharepoint/soap/";
        const string SUCCESS = "0x00000000";
        const string FOLDER_EXISTS = "0x8107090d";
        const string PATH_NOT_FOUND = "0x80070003";

        static XmlDocument lists = new XmlDocument();
        static string dataFolder;

        static void Main(string[] args)
        {
            lists.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lists.xml"));
            dataFolder = Path.GetFullPath(args[1]);
            foreach (XmlElement list in lists.DocumentElement.SelectNodes("List"))
            {
                Directory.CreateDirectory(ListFolder(list));
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("SharePoint stand-in on http://127.0.0.1:{0}/, data in {1}", args[0], dataFolder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string answer;
                try
                {
                    XmlDocument request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    XmlElement call = (XmlElement)request.GetElementsByTagName("Body", SoapNamespace)[0].FirstChild;
                    // The site is the path before _vti_bin, e.g. "/" or "/sites/archive/".
                    string path = context.Request.Url.AbsolutePath;
                    string site = path.Substring(0, path.IndexOf("_vti_bin/"));
                    Console.WriteLine("{0} {1}", path, call.LocalName);
                    answer = String.Format("<{0}Response xmlns='{1}'>{2}</{0}Response>", call.LocalName, SharePointNamespace, Answer(call, site));
                }
                catch (Exception e)
                {
                    Console.WriteLine("fault: " + e.Message);
                    context.Response.StatusCode = 500;
                    answer = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
                }
                byte[] body = Encoding.UTF8.GetBytes("<?xml version='1.0' encoding='utf-8'?><soap:Envelope xmlns:soap='" + SoapNamespace + "'><soap:Body>" + answer + "</soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static string Answer(XmlElement call, string site)
        {
            switch (call.LocalName)
            {
                case "GetListCollection":
                    StringBuilder collection = new StringBuilder("<GetListCollectionResult><Lists>");
                    foreach (XmlElement list in lists.DocumentElement.SelectNodes("List"))
                    {
                        XmlElement entry = Describe(list);
                        entry.IsEmpty = true;
                        collection.Append(entry.OuterXml);
                    }
                    return collection.Append("</Lists></GetListCollectionResult>").ToString();
                case "GetList":
                    return "<GetListResult>" + Describe(FindList(Parameter(call, "listName").InnerText)).OuterXml + "</GetListResult>";
                case "UpdateListItems":
                    return "<UpdateListItemsResult><Results>" + UpdateListItems(FindList(Parameter(call, "listName").InnerText), (XmlElement)Parameter(call, "updates").FirstChild) + "</Results></UpdateListItemsResult>";
                case "CopyIntoItems":
                    return CopyIntoItems(call, site);
            }
            throw new NotSupportedException("The stand-in does not serve " + call.LocalName);
        }

        static XmlNode Parameter(XmlElement call, string name)
        {
            XmlNode parameter = call[name, SharePointNamespace];
            if (parameter == null)
            {
                throw new ArgumentException("Parameter " + name + " is missing");
            }
            return parameter;
        }

        // A list is named by its title or its ID.
        static XmlElement FindList(string name)
        {
            foreach (XmlElement list in lists.DocumentElement.SelectNodes("List"))
            {
                if (list.GetAttribute("Title") == name || list.GetAttribute("ID") == name)
                {
                    return list;
                }
            }
            throw new ArgumentException("List does not exist: " + name);
        }

        static string ListFolder(XmlElement list)
        {
            return Path.Combine(dataFolder, list.GetAttribute("Title"));
        }

        // A copy of the list with ItemCount, the number of folders and files stored in it.
        static XmlElement Describe(XmlElement list)
        {
            XmlElement description = (XmlElement)list.CloneNode(true);
            description.SetAttribute("ItemCount", Directory.GetFileSystemEntries(ListFolder(list), "*", SearchOption.AllDirectories).Length.ToString());
            return description;
        }

        // Each method of the batch adds the folder BaseName under the batch's RootFolder, a
        // server-relative path that starts with the list, e.g. "/Documents/a".
        static string UpdateListItems(XmlElement list, XmlElement batch)
        {
            StringBuilder results = new StringBuilder();
            foreach (XmlElement method in batch.SelectNodes("Method"))
            {
                string name = null;
                bool folder = false;
                foreach (XmlElement field in method.SelectNodes("Field"))
                {
                    if (field.GetAttribute("Name") == "BaseName") name = field.InnerText;
                    if (field.GetAttribute("Name") == "FSObjType") folder = field.InnerText == "1";
                }
                if (method.GetAttribute("Cmd") != "New" || !folder || String.IsNullOrEmpty(name))
                {
                    throw new NotSupportedException("The stand-in only adds folders");
                }
                string code = SUCCESS;
                string parent = StoredPath(list, batch.GetAttribute("RootFolder").TrimStart('/'));
                string created = Path.Combine(parent ?? "", name);
                if (parent == null || !Directory.Exists(parent))
                {
                    code = PATH_NOT_FOUND;
                }
                else if (Directory.Exists(created))
                {
                    code = FOLDER_EXISTS;
                }
                else
                {
                    Directory.CreateDirectory(created);
                    Console.WriteLine("created folder " + created);
                }
                results.AppendFormat("<Result ID='{0},New'><ErrorCode>{1}</ErrorCode></Result>", method.GetAttribute("ID"), code);
            }
            return results.ToString();
        }

        // The stored path of a list-relative path "List/a/b", or null when it lies in another list.
        static string StoredPath(XmlElement list, string path)
        {
            string title = list.GetAttribute("Title");
            if (path != title && !path.StartsWith(title + "/"))
            {
                return null;
            }
            return Path.Combine(ListFolder(list), path.Substring(title.Length).TrimStart('/'));
        }

        // Stores the stream at each destination URL, whose path below the site is
        // "List/folder/name"; the folder must exist. The metadata fields are printed.
        static string CopyIntoItems(XmlElement call, string site)
        {
            foreach (XmlElement field in Parameter(call, "Fields").ChildNodes)
            {
                Console.WriteLine("field {0} ({1}): {2}", field.GetAttribute("DisplayName"), field.GetAttribute("Type"), field.GetAttribute("Value"));
            }
            byte[] content = Convert.FromBase64String(Parameter(call, "Stream").InnerText);
            StringBuilder results = new StringBuilder("<CopyIntoItemsResult>0</CopyIntoItemsResult><Results>");
            foreach (XmlElement destination in Parameter(call, "DestinationUrls").ChildNodes)
            {
                string error = null;
                try
                {
                    string path = Uri.UnescapeDataString(new Uri(destination.InnerText).AbsolutePath);
                    if (!path.StartsWith(site))
                    {
                        throw new ArgumentException("The destination is not on this site");
                    }
                    path = path.Substring(site.Length);
                    string file = StoredPath(FindList(path.Split('/')[0]), path);
                    if (!Directory.Exists(Path.GetDirectoryName(file)))
                    {
                        throw new ArgumentException("The folder does not exist");
                    }
                    File.WriteAllBytes(file, content);
                    Console.WriteLine("stored {0} ({1} bytes)", file, content.Length);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                results.AppendFormat("<CopyResult ErrorCode='{0}' ErrorMessage='{1}' DestinationUrl='{2}'/>", error == null ? "Success" : "DestinationInvalid", SecurityElement.Escape(error ?? ""), SecurityElement.Escape(destination.InnerText));
            }
            return results.Append("</Results>").ToString();
        }
    }
}
