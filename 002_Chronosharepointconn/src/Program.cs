/*
 * Runs a single SharePoint operation from the command line, driven by an XML query file, and
 * writes an XML result file. Main reads the connection settings and the procedure name with its
 * parameters from the query into static fields. It then calls one of four procedures: list the
 * visible lists, describe one list's fields, create a folder path, or upload a document with
 * metadata. Each procedure builds its own web service proxy from those fields. Each writes the
 * output file itself, with outcode "0" on success or "1" plus an errorinfo element on failure.
 */
using System;
using System.Xml;
using System.IO;
using System.Net;
using System.Globalization;


namespace Chrono_sharepoint_conn
{
    /// <summary>
    /// All state is static and is filled once by Main before any procedure runs, so the procedures
    /// take almost nothing as arguments and read these fields directly.
    /// </summary>
    class Program
    {

       
        /// <summary>
        /// Paths taken from the two command-line arguments; outfile is rewritten by every
        /// procedure, and a later writer replaces what an earlier one wrote.
        /// </summary>
        private static string infile;
        private static string outfile;
       
        /// <summary>
        /// Compared as text with the error code the Lists service returns for a folder batch;
        /// either value makes a folder creation count as success.
        /// </summary>
        static string FOLDER_EXISTS = "0x8107090d";
        static string SUCCESS = "0x00000000";

        /// <summary>
        /// Site address from connect/server; Main always leaves it ending in "/" so service paths
        /// such as "_vti_bin/lists.asmx" can be appended directly.
        /// </summary>
        private static string server;
        /// <summary>
        /// Chooses the credentials in CreateCredentials; user, password and domain are read from
        /// the same connect element but only matter for "RegularAccount".
        /// </summary>
        private static string credentialstype;
        private static string user;
        private static string password;
        private static string domain;
        private static String timeout;

        /// <summary>
        /// procedure_name picks the operation in Main; the paramN fields hold the optional
        /// procedure attributes and stay null when an attribute is absent.
        /// </summary>
        private static String procedure_name;
        private static String procedure_param1;
        private static String procedure_param2;
        private static String procedure_param3;
        private static String procedure_param4;
        private static String procedure_param5;
        private static String procedure_param6;
        private static String procedure_param7;
        private static String procedure_param8;
        private static String procedure_param9;

        /// <summary>
        /// Holds the detail of the last folder creation failure, as response XML or exception text,
        /// so callers can put it in the exception they throw after a false result.
        /// </summary>
        static string lasterror = "";
       

        /// <summary>
        /// Creates each segment of a slash-separated path after the first, nesting each one under
        /// the segments already handled, and stops at the first segment that fails. The first
        /// segment is treated as an existing parent and is never created here. That is why
        /// _createfolder creates a leading segment on its own before passing the rest.
        /// </summary>
        private static bool CreateFolder(string listName, string destinationFolder)
        {

            // Example: "/a/b" splits into "", "a", "b", so "a" is created at the list root and
            // then "b" under "/a"; "a/b/c" creates only "b" under "a" and "c" under "a/b".
            string[] arrFolders = destinationFolder.Split('/');
            if (arrFolders.Length > 0)
            {
                // Colons are mapped to "_" in the parent as well, matching the name the child
                // creation gives each segment, so parent paths refer to folders as they were
                // actually named.
                string rootFolder = arrFolders[0].Replace(":", "_");

                for (int i = 1; i < arrFolders.Length; i++)
                {
                    if (!CreateFolder(listName, rootFolder, arrFolders[i]))
                    {
                        return false;
                    }

                    // The parent grows only after the segment exists, under the name it was
                    // created with, so the next segment nests under it.
                    rootFolder += "/" + arrFolders[i].Replace(":", "_");
                }

            }
            return true;

        }

        /// <summary>
        /// Asks the Lists service to add one folder named newFolderName inside rootSubFolderName of
        /// the list, or at the list root when rootSubFolderName is empty. It returns true when the
        /// service reports success or that the folder already exists, so repeating a path is
        /// harmless. Every failure, including exceptions, returns false with lasterror set.
        /// </summary>
        private static bool CreateFolder(string listName, string rootSubFolderName, string newFolderName)
        {
            
            // Cleared first so a false result never carries text from an earlier call.
            lasterror = "";
            try
            {
                Chrono_sharepoint_conn.ListsWebService.Lists lists = new ListsWebService.Lists();
                lists.Url = server + "_vti_bin/lists.asmx";
                lists.Credentials = CreateCredentials();

                //the Name參數 can not contain the following characters: \ / : * ? " < > | # { } % ~ &
                newFolderName = newFolderName.Replace(":", "_");
                         
                // Example: list "Docs" with parent "a/b" gives "/Docs/a/b"; an empty parent gives
                // just "Docs", which gets its leading slash below.
                string folderPath = rootSubFolderName.Length > 0 ? String.Format("/{0}/{1}", listName, rootSubFolderName) : listName;

                // Only placeholder {1}, the folder name, appears in the method XML; folderPath is
                // applied through the RootFolder attribute of the Batch element instead. FSObjType
                // 1 and BaseName tell the service to make a folder with that name.
                string newBatchXML = String.Format("<Method ID='1' Cmd='New'><Field Name='ID'>New</Field><Field Name='FSObjType'>1</Field><Field Name='BaseName'>{1}</Field></Method>",
                                folderPath, newFolderName);

                XmlDocument xmlDoc = new XmlDocument();
                XmlElement elBatch = xmlDoc.CreateElement("Batch");
                // With "Continue" the service reports a per-method result instead of stopping the
                // batch; the code reads the first result's code below.
                elBatch.SetAttribute("OnError", "Continue");


                // Done after the Method XML is built and before RootFolder is set, so the
                // root-level case "Docs" becomes "/Docs" like the nested case.
                if (!folderPath.StartsWith("/")) folderPath = string.Format("/{0}", folderPath);

                
                elBatch.SetAttribute("RootFolder", folderPath);

                elBatch.InnerXml = newBatchXML;

                // create folders
                XmlNode resultNode = lists.UpdateListItems(listName, elBatch);

                // returned value
                if (resultNode != null && (resultNode.FirstChild.FirstChild.InnerText == FOLDER_EXISTS || resultNode.FirstChild.FirstChild.InnerText == SUCCESS))
                {
                    // The checked value is the text of the first child of the first result element
                    // in the response.
                    System.Console.Write( "Created folder: " + folderPath + "/" + newFolderName + "\n" );
                    return true;
                }
                else
                {
                    // The full response XML is kept in lasterror and printed, so the caller's
                    // exception carries the service's own error description.
                    lasterror = resultNode.OuterXml;
                    System.Console.Write("Error creating folder: " + folderPath +  "/" + newFolderName + "Error Details: " + resultNode.OuterXml + "\n");
                    return false;
                }
                    
            }
            catch (Exception ex)
            {
                // Exceptions are not printed here; they reach the user only through lasterror in
                // the caller's exception.
                lasterror = ex.ToString();
                return false;
            }

        }

          
        private static void WriteHelp() {

            var thisAssembly = System.Reflection.Assembly.Load(System.Reflection.Assembly.GetExecutingAssembly().FullName);
            var thisAttributes = thisAssembly.GetCustomAttributes(true);
            foreach (var customAttribute in thisAttributes)
            {
                if (customAttribute is System.Reflection.AssemblyTitleAttribute) Console.WriteLine("Assembly Title: \t" + ((System.Reflection.AssemblyTitleAttribute)customAttribute).Title);
                if (customAttribute is System.Reflection.AssemblyDescriptionAttribute) Console.WriteLine("Assembly Description: \t" + ((System.Reflection.AssemblyDescriptionAttribute)customAttribute).Description);
                if (customAttribute is System.Reflection.AssemblyCopyrightAttribute) Console.WriteLine("Assembly Copyright: \t" + ((System.Reflection.AssemblyCopyrightAttribute)customAttribute).Copyright);
            }

            Console.WriteLine("Assembly Version: \t" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            Console.WriteLine("");

            Console.WriteLine("usage:");
            Console.WriteLine("Chrono_sharepoint_conn [query.xml] [response.xml]");

        }//writehelp

        /// <summary>
        /// Runs one request. It checks the arguments and deletes any old output file, then loads
        /// the query and fills the static fields before dispatching on procedure_name. A missing
        /// required node or attribute, an unknown procedure, or an unreadable query lands in the
        /// catch below, which writes an outcode "1" file. Procedures handle their own failures and
        /// write their own output.
        /// </summary>
        static void Main(string[] args)
        {
            // Fewer than two arguments, or none at all, only prints help; no file is touched.
            if (args == null || args.GetLength(0) < 2 )
            {
                WriteHelp();            
                return;
            }
                infile = args[0];
                outfile = args[1];
                Console.WriteLine("input  file: \t" + infile);
                Console.WriteLine("output file: \t" + outfile);

                try
                {
                    // Removing the old result first means a stale file from an earlier run cannot
                    // be mistaken for this run's answer. File.Delete does not throw when the file
                    // is absent, but a locked file or a bad path ends the run here.
                    System.IO.File.Delete(outfile);
                }
                catch (Exception e)
                {
                    Console.WriteLine("");
                    Console.WriteLine("File delete error: {0}", e.ToString());
                    return;
                }

              
                XmlTextWriter writer = null;
                XmlTextReader reader = null;


                XmlDocument doc = null;
                
                try
                {

                    reader = new XmlTextReader(infile);


                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    // With no resolver, external DTDs and entities named in the query are not
                    // fetched while loading.
                    reader.XmlResolver = null;

                    doc = new XmlDocument();
                    doc.Load(reader);
                    Console.WriteLine("Chrono_sharepoint_conn loaded with XML data successfully ...");

                    // READ XML DATA
                    XmlNode connectNode = doc.SelectSingleNode("//connect");
                    // Both lookups use "//", so the first matching element anywhere in the
                    // document is used, whatever its depth.
                    XmlNode procedureNode = doc.SelectSingleNode("//procedure");
                    if (connectNode == null)
                    {
                        throw new ArgumentException("Node connect cannot be null", "original");
                    }
                    if (procedureNode == null)
                    {
                        throw new ArgumentException("Node procedure cannot be null", "original");
                    }

                    XmlAttribute attr = (XmlAttribute)connectNode.Attributes.GetNamedItem("server");
                    if (attr == null)
                    {
                        throw new ArgumentException("Parameter connect/server cannot be null", "original");
                    }
                    server = attr.Value;
                    if (server.EndsWith("/") == false) server = server + "/";
                    

                    // Every connect attribute from here down to timeout is mandatory, even when
                    // its value is not used by the chosen credentials type.
                    attr = (XmlAttribute)connectNode.Attributes.GetNamedItem("credentialstype");
                    if (attr == null)
                    {
                        throw new ArgumentException("Parameter connect/credentialstype cannot be null", "original");
                    }
                    credentialstype = attr.Value;

                    attr = (XmlAttribute)connectNode.Attributes.GetNamedItem("user");
                    if (attr == null)
                    {
                        throw new ArgumentException("Parameter connect/user cannot be null", "original");
                    }
                    user = attr.Value;

                    attr = (XmlAttribute)connectNode.Attributes.GetNamedItem("password");
                    if (attr == null)
                    {
                        throw new ArgumentException("Parameter connect/password cannot be null", "original");
                    }
                    password = attr.Value;

                    attr = (XmlAttribute)connectNode.Attributes.GetNamedItem("domain");
                    if (attr == null)
                    {
                        throw new ArgumentException("Parameter connect/domain cannot be null", "original");
                    }
                    domain = attr.Value;

                    attr = (XmlAttribute)connectNode.Attributes.GetNamedItem("timeout");
                    if (attr == null)
                    {
                        throw new ArgumentException("Parameter connect/timeout cannot be null", "original");
                    }
                    timeout = attr.Value;

                    
                    attr = (XmlAttribute)procedureNode.Attributes.GetNamedItem("name");
                    if (attr == null)
                    {
                        throw new ArgumentException("Parameter procedure/name cannot be null", "original");
                    }
                    procedure_name = attr.Value;

                    // The nine parameters are optional; their meaning depends on the procedure,
                    // for example list name for getappdescription, or list, folder, target name
                    // and local path for uploaddocument.
                    attr = (XmlAttribute)procedureNode.Attributes.GetNamedItem("param1");
                    if (attr != null)
                    {
                        procedure_param1 = attr.Value;
                        
                    }
                    attr = (XmlAttribute)procedureNode.Attributes.GetNamedItem("param2");
                    if (attr != null)
                    {
                        procedure_param2 = attr.Value;

                    }
                    attr = (XmlAttribute)procedureNode.Attributes.GetNamedItem("param3");
                    if (attr != null)
                    {
                        procedure_param3 = attr.Value;

                    }
                    attr = (XmlAttribute)procedureNode.Attributes.GetNamedItem("param4");
                    if (attr != null)
                    {
                        procedure_param4 = attr.Value;

                    }
                    attr = (XmlAttribute)procedureNode.Attributes.GetNamedItem("param5");
                    if (attr != null)
                    {
                        procedure_param5 = attr.Value;

                    }
                    attr = (XmlAttribute)procedureNode.Attributes.GetNamedItem("param6");
                    if (attr != null)
                    {
                        procedure_param6 = attr.Value;

                    }
                    attr = (XmlAttribute)procedureNode.Attributes.GetNamedItem("param7");
                    if (attr != null)
                    {
                        procedure_param7 = attr.Value;

                    }
                    attr = (XmlAttribute)procedureNode.Attributes.GetNamedItem("param8");
                    if (attr != null)
                    {
                        procedure_param8 = attr.Value;

                    }
                    attr = (XmlAttribute)procedureNode.Attributes.GetNamedItem("param9");
                    if (attr != null)
                    {
                        procedure_param9 = attr.Value;

                    }


                    Console.WriteLine("Executing procedure: " + procedure_name);

                    // Names are compared case-sensitively, so "GetAppList" falls through to the
                    // invalid-name exception.
                    if (procedure_name == "getapplist")
                    {
                        getapplist();
                    }
                    else if (procedure_name == "getappdescription")
                    {
                        getappdescription();
                    }
                    else if (procedure_name == "createfolder")
                    {
                        // createfolder takes the list from param1 and the folder path from param2.
                        _createfolder(procedure_param1, procedure_param2);                        
                    }
                    else if (procedure_name == "uploaddocument")
                    {
                        UploadDocument(doc);
                    }
                    else
                    {
                        throw new ArgumentException("Parameter procedure/name is not valid (" + procedure_name + ")", "original");
                    }

                   

                   
}
                catch (Exception e)
                {

                    // Written with an XML declaration and the same root element as successful
                    // results, so a reader only has to check outcode to tell the two apart.
                    writer = new XmlTextWriter(outfile, null);

                    writer.WriteStartDocument();
                    writer.WriteStartElement("Chrono_sharepoint_conn");
                    writer.WriteAttributeString("outcode", "1");
                    writer.WriteElementString("errorinfo", e.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();

                    Console.WriteLine("");
                    Console.WriteLine("error: \r\n{0}", e.ToString());
                   
                }

        }

        /// <summary>
        /// "WindowsLogonUser" and any value other than "RegularAccount" use the process's default
        /// credentials; only "RegularAccount" builds an explicit user, password and domain
        /// credential.
        /// </summary>
        private static ICredentials CreateCredentials()
        {
            if (credentialstype == "WindowsLogonUser")
                return System.Net.CredentialCache.DefaultCredentials;
            else if (credentialstype == "RegularAccount") return new System.Net.NetworkCredential(user, password, domain);
            else return System.Net.CredentialCache.DefaultCredentials;
        }

        
        /// <summary>
        /// Creates a folder path in the list app and, on success, writes an outcode "0" file naming
        /// the createfolder procedure. It is called from Main and from UploadDocument; in the
        /// second case the upload's own result file replaces this one later. On failure it writes
        /// an error file and returns false instead of throwing.
        /// </summary>
        private static bool _createfolder(string app, string folder)
        {

            XmlTextWriter writer = null;
            XmlTextWriter err_writer = null;

           
            try
            {

                  // The segment count comes from procedure_param2, not from the folder argument.
                  // Example: "/a/b" trims to "a/b" and gives two items, "a" gives one.
                  string[] items = procedure_param2.TrimStart('/').Split('/');
                  // One segment: the folder is normalised to "/a", which CreateFolder splits into
                  // "" and "a", so "a" is created at the list root.
                  if (items.Length == 1)
                  {
                         if (folder.StartsWith("/") == false) folder = "/" + folder;
                         if (folder.EndsWith("/")) folder = folder.Substring(0,folder.Length - 1); 
                  }
                  else
                  {
                      // Several segments: the first one is created alone as "/a", because the
                      // second CreateFolder call treats its own first segment as an existing
                      // parent.
                      string first = items[0];
                      if (first.StartsWith("/") == false) first = "/" + first;
                      if (first.EndsWith("/")) first = first.Substring(0, first.Length - 1);

                      if (!CreateFolder(app, first))
                      {                          
                              throw new ArgumentException("CreateFolder error: " + lasterror, "original");
                          }                      

                      // Example: "/a/b/" becomes "a/b", so the next call creates "b" under "a"
                      // without trying to create "a" again.
                      if (folder.StartsWith("/")) folder = folder.Substring(1, folder.Length - 1);
                      if (folder.EndsWith("/")) folder = folder.Substring(0, folder.Length - 1); 
                  }

                // Shared by both branches; any false result becomes an exception carrying
                // lasterror, which the catch below writes to the output file.
                if (!CreateFolder(app,folder))
                   {
                       throw new ArgumentException("CreateFolder error: " + lasterror, "original");
                   }
                                   
                    // Only reached after every segment has been created or found to exist already.
                    writer = new XmlTextWriter(outfile, null);

                    writer.WriteStartDocument();
                    writer.WriteStartElement("Chrono_sharepoint_conn");
                    writer.WriteAttributeString("outcode", "0");
                    writer.WriteAttributeString("procedure", "createfolder");
                    writer.WriteAttributeString("version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();

                    return true;           
            }
            catch (Exception e)
            {
                
                    // This error file has no XML declaration, unlike Main's, but it has the same
                    // root element, outcode "1" and errorinfo.
                    err_writer = new XmlTextWriter(outfile, null);
                    err_writer.WriteStartElement("Chrono_sharepoint_conn");
                    err_writer.WriteAttributeString("outcode", "1");
                    err_writer.WriteElementString("errorinfo", e.ToString());
                    err_writer.WriteEndElement();
                    err_writer.Close();

                    Console.WriteLine("");
                    Console.WriteLine("error: \r\n{0}", e.ToString());                
            }
            
            // Reached only from the catch; success returns inside the try.
            return false;
        }



        /// <summary>
        /// Fetches every list on the site and writes one sharepoint_list element, plus a console
        /// summary, for each list whose Hidden attribute is "False". Returns false and writes an
        /// outcode "1" file when the service returns nothing or anything throws.
        /// </summary>
        private static bool getapplist()
        {

              XmlTextWriter err_writer = null;

            XmlTextWriter writer = null;
          
            try
            {
                Chrono_sharepoint_conn.ListsWebService.Lists lists = new ListsWebService.Lists();
                lists.Url = server + "_vti_bin/lists.asmx";
                lists.Credentials = CreateCredentials();

                // Each child of the returned node is one list, with its properties held as
                // attributes.
                XmlNode ndLists = lists.GetListCollection();
                if (ndLists != null)
                {
                    writer = new XmlTextWriter(outfile, null);
                  
                    writer.WriteStartDocument();                    
                    writer.WriteStartElement("Chrono_sharepoint_conn");
                    writer.WriteAttributeString("outcode", "0");
                    writer.WriteAttributeString("procedure", "getapplist");
                    writer.WriteAttributeString("version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

                    for (int i = 0; i < ndLists.ChildNodes.Count; i++)
                    {
                        XmlNode ndList = ndLists.ChildNodes[i];                        
                        // The match is exact: lists without a Hidden attribute, or with any value
                        // other than "False", are left out.
                        if (ndList.Attributes["Hidden"] != null && ndList.Attributes["Hidden"].Value == "False")
                        {
                            string desc = ndList.Attributes["Description"].Value;
                            // The truncation is for the console only. Example: a 60-character
                            // description prints as its first 50 characters plus "...", while the
                            // XML keeps the full text.
                            if (desc.Length  > 50) { 
                                           desc = desc.Substring(0, 50) + "...";
                            }
                            Console.WriteLine(ndList.Attributes["Title"].Value + ":\t" + desc);
                           
                            Console.WriteLine("\tEnableFolderCreation:\t" + ndList.Attributes["EnableFolderCreation"].Value);
                            Console.WriteLine("\tItemCount:\t" + ndList.Attributes["ItemCount"].Value);                           
                            Console.WriteLine("\tAllowDeletion:\t" + ndList.Attributes["AllowDeletion"].Value);
                            Console.WriteLine("\tImageUrl:\t" + ndList.Attributes["ImageUrl"].Value);
                            Console.WriteLine("\tID:\t\t" + ndList.Attributes["ID"].Value);

                            // Each attribute read below must exist on the list node; a missing one
                            // makes the indexer return null, and the exception is handled by the
                            // catch.
                            writer.WriteStartElement("sharepoint_list");
                            writer.WriteAttributeString("Title", ndList.Attributes["Title"].Value);
                            writer.WriteAttributeString("Description", ndList.Attributes["Description"].Value);
                            writer.WriteAttributeString("EnableFolderCreation", ndList.Attributes["EnableFolderCreation"].Value);
                            writer.WriteAttributeString("ItemCount", ndList.Attributes["ItemCount"].Value);                      
                            writer.WriteAttributeString("AllowDeletion", ndList.Attributes["AllowDeletion"].Value);
                            writer.WriteAttributeString("ImageUrl", ndList.Attributes["ImageUrl"].Value);
                            writer.WriteAttributeString("ID", ndList.Attributes["ID"].Value);                        
                            writer.WriteEndElement();
                        }                        
                        

                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();

                    return true;
                }
                else
                {
                    // writer is always null on this branch because it is only created when ndLists
                    // is non-null.
                    if (writer != null) writer.Close();

                    err_writer = new XmlTextWriter(outfile, null);
                    err_writer.WriteStartDocument();
                    err_writer.WriteStartElement("Chrono_sharepoint_conn");
                    err_writer.WriteAttributeString("outcode", "1");
                    err_writer.WriteElementString("errorinfo", "Error retrieving application lists");
                    err_writer.WriteEndElement();
                    err_writer.WriteEndDocument();
                    err_writer.Close();

                    Console.WriteLine("");
                    Console.WriteLine("error: \r\n{0}", "Error retrieving application lists");

                    return false;

                }
            }
            catch (Exception e)
            {
                    // The partly written success file is closed first so the error writer can
                    // reopen and replace the same path.
                    if (writer != null) writer.Close();

                    err_writer = new XmlTextWriter(outfile, null);
                    err_writer.WriteStartElement("Chrono_sharepoint_conn");
                    err_writer.WriteAttributeString("outcode", "1");
                    err_writer.WriteElementString("errorinfo", e.ToString());
                    err_writer.WriteEndElement();
                    err_writer.Close();

                    Console.WriteLine("");
                    Console.WriteLine("error: \r\n{0}", e.ToString());

            }



            return false;

        }


        /// <summary>
        /// Describes the fields of the list named in param1, writing one appfield element and a
        /// console block for each field not marked read-only. Attributes missing on a field are
        /// written as empty strings.
        /// </summary>
        private static bool getappdescription()
        {

            XmlTextWriter err_writer = null;

            XmlTextWriter writer = null;
            try
            {
                Chrono_sharepoint_conn.ListsWebService.Lists lists = new ListsWebService.Lists();
                lists.Url = server + "_vti_bin/lists.asmx";
                lists.Credentials = CreateCredentials();

                // The output file is opened before the service call, so a failure anywhere below
                // leaves a partial file that the catch closes and then replaces.
                writer = new XmlTextWriter(outfile, null);
                writer.WriteStartDocument();
                writer.WriteStartElement("Chrono_sharepoint_conn");
                writer.WriteAttributeString("outcode", "0");
                writer.WriteAttributeString("procedure", "getappdescription");
                writer.WriteAttributeString("version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

                XmlNode ndList = lists.GetList(procedure_param1);
                // The first child of the returned list node is taken as the container of field
                // definitions; each of its children is one field.
                XmlNode ndFields = ndList.FirstChild;
                 
                        foreach (XmlNode node in ndFields.ChildNodes)
                        {


                            string ReadOnly = String.Empty;
                            string DisplayName = String.Empty;
                            string Name = String.Empty;
                            string FieldType = String.Empty;
                            string EnforceUniqueValues = String.Empty;
                            string MaxLength = String.Empty;
                            string ID = String.Empty;
                            string RowOrdinal = String.Empty;
                            
                            if (node.Attributes["ReadOnly"] != null) ReadOnly = node.Attributes["ReadOnly"].Value;
                            // Lower-casing makes "TRUE" and "True" count as read-only too; a
                            // missing attribute stays empty and the field is kept.
                            ReadOnly = ReadOnly.ToLower();
                            if (ReadOnly != "true")
                            {
                                if (node.Attributes["Name"] != null) Name = node.Attributes["Name"].Value;

                                if (node.Attributes["DisplayName"] != null) DisplayName = node.Attributes["DisplayName"].Value;

                                if (node.Attributes["Type"] != null)
                                {
                                    FieldType = node.Attributes["Type"].Value;

                                }


                                if (node.Attributes["EnforceUniqueValues"] != null) EnforceUniqueValues = node.Attributes["EnforceUniqueValues"].Value;

                                if (node.Attributes["MaxLength"] != null) MaxLength = node.Attributes["MaxLength"].Value;

                                if (node.Attributes["ID"] != null) ID = node.Attributes["ID"].Value;

                                if (node.Attributes["RowOrdinal"] != null) RowOrdinal = node.Attributes["RowOrdinal"].Value;

                                // Empty strings are written rather than leaving attributes out, so
                                // every appfield has the same seven attributes.
                                writer.WriteStartElement("appfield");
                                writer.WriteAttributeString("DisplayName", DisplayName);
                                writer.WriteAttributeString("Name", Name);
                                writer.WriteAttributeString("type", FieldType);                               
                                writer.WriteAttributeString("EnforceUniqueValues", EnforceUniqueValues);                              
                                writer.WriteAttributeString("MaxLength", MaxLength);                                
                                writer.WriteAttributeString("ID", ID);
                                writer.WriteAttributeString("RowOrdinal", RowOrdinal);
                                writer.WriteEndElement();


                                Console.WriteLine("Name: " + Name);
                                Console.WriteLine("\tDisplayName: " + DisplayName);
                                Console.WriteLine("\tIsReadOnly: " + ReadOnly);                                
                                Console.WriteLine("\ttype: " + FieldType);                            
                                Console.WriteLine("\tEnforceUniqueValues: " + EnforceUniqueValues);
                                Console.WriteLine("\tMaxLength: " + MaxLength);
                                Console.WriteLine("\tID: " + ID);
                                Console.WriteLine("\tRowOrdinal: " + RowOrdinal);                             
                            } 
                        }

                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();

                        return true;
                  
            }
              catch (Exception e)
              {
                  // Closes the early success writer so the error writer can take over the same
                  // file.
                  if (writer != null) writer.Close();

                  err_writer = new XmlTextWriter(outfile, null);
                  err_writer.WriteStartElement("Chrono_sharepoint_conn");
                  err_writer.WriteAttributeString("outcode", "1");
                  err_writer.WriteElementString("errorinfo", e.ToString());
                  err_writer.WriteEndElement();
                  err_writer.Close();

                  Console.WriteLine("");
                  Console.WriteLine("error: \r\n{0}", e.ToString());
                  return false;
              }

        }


        /// <summary>
        /// Uploads one local file into a list folder with metadata. It reads each field element
        /// under the query's fieldset into the Copy service's field format and makes sure the
        /// target folder exists through _createfolder. Then it sends the file bytes with
        /// CopyIntoItems and writes an outcode "0" file only when the service reports success for
        /// the single destination.
        /// </summary>
        private static void UploadDocument(XmlDocument xmld)
        {

            XmlTextWriter err_writer = null;

            XmlTextWriter writer = null;
            try
            {
                // param1 is the list, param2 the folder inside it, param3 the name given to the
                // file on the server, and param4 the local file to send.
                string app = procedure_param1;
                string folder = procedure_param2;
                string serverFileName = procedure_param3;
                string localfullpath = procedure_param4;

                Chrono_sharepoint_conn.SharepointCopyService.Copy copyService = new SharepointCopyService.Copy();
                copyService.Url = server + "_vti_bin/copy.asmx";
                copyService.Credentials = CreateCredentials();

               
                SharepointCopyService.CopyResult[] results;


                // The path is absolute, so fields are only found when the query's root element is
                // named Chrono_sharepoint_conn; any other root gives an empty metadata array.
                XmlNodeList fields = xmld.SelectNodes("//Chrono_sharepoint_conn/fieldset/field");
                // One entry per field element, filled in order by the loop using the counter i.
                SharepointCopyService.FieldInformation[] metadata = new SharepointCopyService.FieldInformation[fields.Count];

                int i = 0;
                foreach (XmlNode field in fields)
                {
                    String DisplayName = "";
                    String Value = "";
                    // A field without a FieldType attribute is sent as Text; an unrecognised type
                    // name leaves Type at its default value.
                    String FieldType = "Text";
                    if (field.Attributes.GetNamedItem("name") != null) DisplayName = field.Attributes.GetNamedItem("name").Value;
                    if (field.Attributes.GetNamedItem("value") != null) Value = field.Attributes.GetNamedItem("value").Value;
                    if (field.Attributes.GetNamedItem("FieldType") != null) FieldType = field.Attributes.GetNamedItem("FieldType").Value;


                    metadata[i] = new SharepointCopyService.FieldInformation();
                    metadata[i].DisplayName = DisplayName;

                    metadata[i].Value = Value;
                    if (FieldType == "Text") metadata[i].Type = SharepointCopyService.FieldType.Text;

                    else if (FieldType == "Number") metadata[i].Type = SharepointCopyService.FieldType.Number;

                    else if (FieldType == "Integer") metadata[i].Type = SharepointCopyService.FieldType.Integer;

                    else if (FieldType == "Note") metadata[i].Type = SharepointCopyService.FieldType.Note;

                    else if (FieldType == "DateTime")                 
                    {
                        // The value is parsed with the machine's current culture and re-rendered
                        // in en-US format. A value that does not parse throws, and the whole
                        // upload fails through the catch.
                        DateTime valuedt = DateTime.Parse(Value);
                        metadata[i].Value = valuedt.ToString(new CultureInfo("en-us"));
                        metadata[i].Type = SharepointCopyService.FieldType.DateTime;
                    }
                    else if (FieldType == "Choice") metadata[i].Type = SharepointCopyService.FieldType.Choice;

                    else if (FieldType == "Boolean") metadata[i].Type = SharepointCopyService.FieldType.Boolean;

                    else if (FieldType == "Currency") metadata[i].Type = SharepointCopyService.FieldType.Currency;

                    else if (FieldType == "MultiChoice") metadata[i].Type = SharepointCopyService.FieldType.MultiChoice;

                    else if (FieldType == "File") metadata[i].Type = SharepointCopyService.FieldType.File;

                    else if (FieldType == "User") metadata[i].Type = SharepointCopyService.FieldType.User;

                    i++;

                }




                // Example: "a" becomes "/a/", "/a" becomes "/a/", and an empty folder becomes "/",
                // which the length check below keeps from growing into "//".
                if (!folder.StartsWith("/"))
                       folder = "/" + folder;


                 if (!folder.EndsWith("/")&& folder.Length != 1 ) folder = folder + "/";

                 // The root folder "/" needs no creation; any other folder goes through
                 // _createfolder, which writes its own result or error file before this method's
                 // output replaces it.
                 if (folder != "/" && !_createfolder(app, folder))
                 {
                     throw new ArgumentException("CreateFolder error (" + folder + "): " + lasterror, "original");
                 }

                // Example: server "s/", list "Docs", folder "/a/" and name "x.pdf" give
                // "s/Docs/a/x.pdf"; at the root the folder "/" gives "s/Docs/x.pdf".
                string[] destinationUrl = { server + app + folder + serverFileName };

                // Copy file
                System.IO.FileStream fstream = new System.IO.FileStream(localfullpath, System.IO.FileMode.Open, System.IO.FileAccess.Read);


                // The whole file is held in memory, sized from the stream length, before the
                // service call.
                byte[] fileContents = new byte[fstream.Length];

                fstream.Read(fileContents, 0, Convert.ToInt32(fstream.Length));
                fstream.Close();
            
                // Only the local path is passed as the source argument; the file content itself
                // travels in fileContents.
                uint resultCopyInto = copyService.CopyIntoItems(localfullpath, destinationUrl, metadata, fileContents, out results);

                Console.Write("Resultado: {0:D}\n", resultCopyInto);
                if (resultCopyInto == 0)
                {
                    // A zero return only says the call went through; the per-destination result
                    // for the one URL decides whether the copy succeeded.
                    if (results[0].ErrorCode != SharepointCopyService.CopyErrorCode.Success)
                    {
                        throw new ArgumentException("CopyIntoItems error:" + results[0].ErrorMessage.ToString(), "original");                                                  
                    }
                


                }
                else
                {
                    throw new ArgumentException("CopyIntoItems error", "original");     
                }
                

                // Written last, so it replaces any file that _createfolder wrote while preparing
                // the folder.
                writer = new XmlTextWriter(outfile, null);
                writer.WriteStartDocument();
                writer.WriteStartElement("Chrono_sharepoint_conn");
                writer.WriteAttributeString("outcode", "0");
                writer.WriteAttributeString("procedure", "uploaddocument");
                writer.WriteAttributeString("version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();


            }
            catch (Exception e)
            {
                // Any failure in metadata parsing, folder creation, file reading or the copy
                // itself ends up here as a single outcode "1" file with the exception text.
                err_writer = new XmlTextWriter(outfile, null);
                err_writer.WriteStartElement("Chrono_sharepoint_conn");
                err_writer.WriteAttributeString("outcode", "1");
                err_writer.WriteElementString("errorinfo", e.ToString());
                err_writer.WriteEndElement();
                err_writer.Close();

                Console.WriteLine("");
                Console.WriteLine("error: \r\n{0}", e.ToString());
                
            }

        }

    }



}
