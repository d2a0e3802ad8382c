using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace Chrono_sharepoint_conn
{
    /// <summary>
    /// Starts the SharePoint stand-in of stubs/ on a free port of 127.0.0.1 with an empty data
    /// folder, and keeps what it prints.
    /// </summary>
    public class SharePointSite : IDisposable
    {
        /// <summary>
        /// The server's data lives in the data subfolder; the server creates it, and Folder with
        /// it, when it makes each list's directory at startup. Query and response files of each
        /// request sit beside it, and Dispose deletes everything.
        /// </summary>
        public string Folder = Path.Combine(Path.GetTempPath(), "sharepoint-" + Guid.NewGuid().ToString("N"));
        public string Url;
        public StringBuilder Output = new StringBuilder();
        Process server;

        public SharePointSite()
        {
            // Binding to port 0 lets the system pick a free port; its number is read and the port
            // released so the server can bind to it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            // The arguments are the port and the quoted data folder, in the order of the server's
            // usage line.
            server = ChronoSharepointConnTests.Start("SharePoint.exe", port + " \"" + Path.Combine(Folder, "data") + "\"");
            // Output lines arrive on another thread, so appends and reads share a lock on Output;
            // at end of stream line.Data is null, and AppendLine then adds an empty line.
            server.OutputDataReceived += (sender, line) => { lock (Output) Output.AppendLine(line.Data); };
            server.BeginOutputReadLine();
            // Waits up to about 10 seconds (100 tries of 100 ms) for the line the server prints
            // after its listener has started; if the line never comes, the constructor still
            // returns and the tests fail on their first request.
            for (int tries = 0; tries < 100 && !Printed("SharePoint stand-in on"); tries++)
            {
                Thread.Sleep(100);
            }
        }

        public bool Printed(string text)
        {
            lock (Output) return Output.ToString().Contains(text);
        }

        public void Dispose()
        {
            // Kill is needed because the server loops forever; only then is Folder removed
            // recursively.
            server.Kill();
            Directory.Delete(Folder, true);
        }
    }

    public class ChronoSharepointConnTests : IClassFixture<SharePointSite>
    {
        SharePointSite site;

        public ChronoSharepointConnTests(SharePointSite site)
        {
            this.site = site;
        }

        public static Process Start(string program, string arguments)
        {
            // The program is run from the test's output folder with stdout redirected, so the
            // caller must read or drain that stream.
            return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" " + arguments) { RedirectStandardOutput = true, UseShellExecute = false });
        }

        /// <summary>
        /// Runs Chrono_sharepoint_conn on a request with the given procedure and returns the
        /// response, as one process a request.
        /// </summary>
        XmlElement Request(string procedure, string connect = null)
        {
            // A fresh GUID names each query and response pair, so tests sharing the folder never
            // overwrite each other's files.
            string name = Guid.NewGuid().ToString("N");
            string query = Path.Combine(site.Folder, name + ".xml");
            string response = Path.Combine(site.Folder, name + ".response.xml");
            File.WriteAllText(query, "<Chrono_sharepoint_conn>" + (connect ?? "<connect server='" + site.Url + "' credentialstype='WindowsLogonUser' user='' password='' domain='' timeout='10000' />") + procedure + "</Chrono_sharepoint_conn>");
            Process program = Start("Chrono_sharepoint_conn.exe", "\"" + query + "\" \"" + response + "\"");
            // Reading stdout to the end before WaitForExit keeps the child from blocking on a full
            // pipe.
            program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            XmlDocument document = new XmlDocument();
            // Load throws if the program wrote no response, so that failure shows as an exception
            // in the test.
            document.Load(response);
            return document.DocumentElement;
        }

        string Stored(string path)
        {
            return Path.Combine(site.Folder, "data", path);
        }

        [Fact]
        public void FewerThanTwoArgumentsPrintTheUsageAndWriteNoResponse()
        {
            string folder = Directory.CreateDirectory(Path.Combine(site.Folder, "usage")).FullName;
            // Only one argument is given, below the two the program needs.
            Process program = Start("Chrono_sharepoint_conn.exe", "\"" + Path.Combine(folder, "query.xml") + "\"");
            string output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            Assert.Contains("Chrono_sharepoint_conn [query.xml] [response.xml]", output);
            // The folder is new, so any file in it would be a response or query the program wrote
            // despite the bad arguments.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void GetAppListLeavesOutHiddenLists()
        {
            XmlElement response = Request("<procedure name='getapplist' />");
            Assert.Equal("0", response.GetAttribute("outcode"));
            XmlNodeList lists = response.SelectNodes("sharepoint_list");
            Assert.Equal(2, lists.Count);
            Assert.Equal("Documents", ((XmlElement)lists[0]).GetAttribute("Title"));
            Assert.Equal("Invoices", ((XmlElement)lists[1]).GetAttribute("Title"));
            Assert.Null(response.SelectSingleNode("sharepoint_list[@Title='Workflow History']"));
        }

        [Fact]
        public void GetAppDescriptionLeavesOutReadOnlyFields()
        {
            XmlElement response = Request("<procedure name='getappdescription' param1='Documents' />");
            Assert.Equal("0", response.GetAttribute("outcode"));
            XmlNodeList fields = response.SelectNodes("appfield/@Name");
            // Field order is kept as in the list definition, and the read-only fields of Documents
            // are expected to be dropped by the client, leaving exactly these four.
            Assert.Equal(new[] { "FileLeafRef", "Title", "InvoiceDate", "InvoiceNumber" }, new[] { fields[0].Value, fields[1].Value, fields[2].Value, fields[3].Value });
            Assert.Equal(4, fields.Count);
            Assert.Equal("32", response.SelectSingleNode("appfield[@Name='InvoiceNumber']/@MaxLength").Value);
        }

        [Fact]
        public void CreateFolderMakesNestedFoldersAndSucceedsWhenTheyExist()
        {
            Assert.Equal("0", Request("<procedure name='createfolder' param1='Invoices' param2='2026/December' />").GetAttribute("outcode"));
            Assert.True(Directory.Exists(Stored("Invoices/2026/December")));
            Assert.Equal("0", Request("<procedure name='createfolder' param1='Invoices' param2='2026/December' />").GetAttribute("outcode"));
            Assert.Equal("1", Request("<procedure name='createfolder' param1='Archive' param2='2026' />").GetAttribute("outcode"));
            // A leading slash in the folder path is accepted and still lands directly under the
            // list.
            Assert.Equal("0", Request("<procedure name='createfolder' param1='Invoices' param2='/Drafts' />").GetAttribute("outcode"));
            Assert.True(Directory.Exists(Stored("Invoices/Drafts")));
            Assert.Equal("0", Request("<procedure name='createfolder' param1='Invoices' param2='/Reports/2026' />").GetAttribute("outcode"));
            Assert.True(Directory.Exists(Stored("Invoices/Reports/2026")));
        }

        [Fact]
        public void UploadDocumentStoresTheFileInItsFolderWithItsFields()
        {
            string local = Path.Combine(site.Folder, "scan.pdf");
            File.WriteAllText(local, "%PDF-1.4 scanned invoice");
            XmlElement response = Request("<procedure name='uploaddocument' param1='Documents' param2='Suppliers/Acme' param3='invoice-4711.pdf' param4='" + local + "' /><fieldset><field name='Invoice date' value='2026-12-01T10:30:00' FieldType='DateTime' /><field name='Invoice number' value='4711' /></fieldset>");
            Assert.Equal("0", response.GetAttribute("outcode"));
            Assert.Equal("%PDF-1.4 scanned invoice", File.ReadAllText(Stored("Documents/Suppliers/Acme/invoice-4711.pdf")));
            // The server prints the Value attribute exactly as received, so this checks that the
            // client rewrote the ISO date as 12/1/2026 10:30:00 AM; the collected Output is the
            // failure message.
            Assert.True(site.Printed("field Invoice date (DateTime): 12/1/2026 10:30:00 AM"), site.Output.ToString());
            // A field with no FieldType attribute is expected to be sent as Text.
            Assert.True(site.Printed("field Invoice number (Text): 4711"));
        }

        /// <summary>
        /// Each case gives the procedure, text expected inside errorinfo, and connect, where null
        /// uses the default and an empty string sends none; the second case omits timeout from
        /// connect, and the last names a local file that does not exist.
        /// </summary>
        [Theory]
        [InlineData("<procedure name='getapplist' />", "Node connect cannot be null", "")]
        [InlineData("<procedure name='getapplist' />", "Parameter connect/timeout cannot be null", "<connect server='http://127.0.0.1:9/' credentialstype='' user='' password='' domain='' />")]
        [InlineData("<procedure name='getappdescription' param1='Archive' />", "List does not exist: Archive", null)]
        [InlineData("<procedure name='deletelist' param1='Documents' />", "Parameter procedure/name is not valid (deletelist)", null)]
        [InlineData("<procedure name='uploaddocument' param1='Documents' param2='' param3='a.pdf' param4='/nonexistent/a.pdf' />", "Could not find", null)]
        public void BadRequestsGiveOutcodeOneWithTheError(string procedure, string error, string connect)
        {
            XmlElement response = Request(procedure, connect);
            Assert.Equal("1", response.GetAttribute("outcode"));
            Assert.Contains(error, response.SelectSingleNode("errorinfo").InnerText);
        }
    }
}
