/*
 * Fills a PDF form template with analysis values by writing them as XFDF and running the external
 * pdftk tool on it. The values go to AnalysisResults.xfdf in the current directory; the output
 * folder comes from the CertificatePath app setting or the common documents folder, and an
 * optional save dialog can pick another name and store its folder as the new setting.
 * PdfTemplateName must be set first; the template is checked for locks, then pdftk runs to
 * completion.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Configuration;
using System.Reflection;

namespace ZENVATRO
{
    public class PDFCreater
    {
        public string PdfTemplateName;
        public string sss;
        public string sds;

        /// <summary>
        /// Writes the field values as XFDF, picks the target path and runs pdftk to fill and
        /// flatten the template. Returns the output path, even if the dialog was cancelled; throws
        /// IOException when pdftk fails.
        /// </summary>
        public string createPDF(List<AuswertungXFDF> List, string ZertifikatName, bool doOpenFileSaveDialog, ZENVATROForm theZENVATROForm)
        {
            XFDFData myfieldlist = new XFDFData
            {
                AuswertungXFDFs = List
            };

            MyXFDFData myFields = new MyXFDFData
            {
                AnalysisList = new List<XFDFData> { myfieldlist }
            };

            // The namespace plus the empty-prefix mapping below write the root as xfdf in the XFDF
            // namespace with no prefixes.
            XmlSerializer xSerializer = new XmlSerializer(typeof(MyXFDFData), "http://ns.adobe.com/xfdf/");
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, "http://ns.adobe.com/xfdf/");

            // Overwrites the previous file; the relative name resolves against the current
            // directory, the same one pdftk is started in below.
            using (TextWriter writer = new StreamWriter("AnalysisResults.xfdf", false, Encoding.UTF8))

            {
                xSerializer.Serialize(writer, myFields, namespaces);
            }

            Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            string theFilePath = config.AppSettings.Settings["CertificatePath"].Value;
            if (string.IsNullOrEmpty(theFilePath))
            {
                theFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments) + @"\";
            }
            // Plain concatenation, so the folder must end in a backslash, as the fallback and the
            // saved setting do.
            string theSaveFileName = theFilePath + ZertifikatName;
            if (doOpenFileSaveDialog)
            {
                SaveFileDialog theSaveFileDialog = new SaveFileDialog();
                theSaveFileDialog.InitialDirectory = Path.GetFullPath(theFilePath);
                theSaveFileDialog.Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*";
                theSaveFileDialog.FilterIndex = 1;
                theSaveFileDialog.RestoreDirectory = true;
                theSaveFileDialog.FileName = Path.GetFileNameWithoutExtension(ZertifikatName);

                if (theZENVATROForm.ShowSaveFileDialog(theSaveFileDialog) == DialogResult.OK)
                {
                    theSaveFileName = theSaveFileDialog.FileName;

                    // Overwrite save path, if new path is used
                    if (Path.GetDirectoryName(theSaveFileName) != Path.GetDirectoryName(Path.GetFullPath(theFilePath)))
                    {
                        if (config.AppSettings.Settings["CertificatePath"] != null)
                        {
                            // Removed and added again so the entry holds only the new folder;
                            // Modified writes just the changed settings.
                            config.AppSettings.Settings.Remove("CertificatePath");
                        }
                        config.AppSettings.Settings.Add("CertificatePath", Path.GetDirectoryName(theSaveFileName) + @"\");
                        config.Save(ConfigurationSaveMode.Modified);
                    }
                }
                theSaveFileDialog.Dispose();
            }
            
            Process pdfCreater = new Process();

            FileInfo theSourceFile = new FileInfo(PdfTemplateName);
            IsFileLocked(theSourceFile);

            // Paths are quoted so spaces survive; flatten turns the filled fields into fixed page
            // content.
            pdfCreater.StartInfo = new ProcessStartInfo("pdftk", "\"" + PdfTemplateName + "\"" + " fill_form AnalysisResults.xfdf output " +"\""+ theSaveFileName +"\""+ " flatten");
            pdfCreater.StartInfo.RedirectStandardOutput = true;
            pdfCreater.StartInfo.WorkingDirectory = System.Environment.CurrentDirectory;
            // Must be false for output redirection, and makes the name run as an executable found
            // on the PATH.
            pdfCreater.StartInfo.UseShellExecute = false;

            pdfCreater.Start();
            // Blocks the calling thread until pdftk exits.
            pdfCreater.WaitForExit();
            int exitCode = pdfCreater.ExitCode;
            pdfCreater.Close();
            if (exitCode != 0)
                throw new IOException("pdftk could not create " + theSaveFileName + " (exit code " + exitCode + ").");

            return theSaveFileName;
        }

        /// <summary>
        /// Same exclusive-open test as in LidAnalyzer: prompts and retries while an existing file
        /// is held open.
        /// </summary>
        protected void IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException) when (File.Exists(file.FullName))
            {
                MessageBox.Show("File is in use. Please close the file " + file + ".");
                IsFileLocked(file);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

        }
    }
}
