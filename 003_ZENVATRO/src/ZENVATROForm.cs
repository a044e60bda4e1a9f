/*
 * A Windows Forms window that lays out its controls in code and lets a 500 ms timer copy newly
 * heard devices from a DeviceIpListener into the list box. Choosing a list entry reads that device
 * over SiLA on the window's thread and keeps the result in odtcDeviceInfo. Evaluate runs on a
 * background thread, reads the text boxes and odtcDeviceInfo, and reports through ShowProgress
 * (BeginInvoke, steps 1 to 3) and ShowError (Invoke). PDFCreater gets the form and can call back
 * ShowSaveFileDialog, which runs the dialog on the window's thread and waits for it.
 */
using DeviceFinder;
using SeltaNia;
using System;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ZENVATRO
{
    /// <summary>
    /// Main window: lists the ODTCs that announce themselves, reads the chosen one's identification
    /// over SiLA, evaluates a measurement log against the analysis rules and makes the certificate.
    /// </summary>
    public class ZENVATROForm : Form
    {
        /// <summary>
        /// SiLA port of an ODTC whose announcement names none (the port FinderResult uses).
        /// </summary>
        const int SiLAPort = 8080;

        /// <summary>
        /// Each timer tick locks its DevList; it is closed in OnFormClosed, after the timer has
        /// stopped.
        /// </summary>
        DeviceIpListener deviceIpListener;
        /// <summary>
        /// Replaced by ReadDevice at each selection, with a parameterless instance when the read
        /// fails or gives no identification; Evaluate reads only its siLAInterfaceVersion, so an
        /// evaluation before any successful read gets what the parameterless constructor leaves
        /// there.
        /// </summary>
        _myODTCDeviceInfo odtcDeviceInfo = new _myODTCDeviceInfo();

        ListBox lstDevices = new ListBox();
        Label lblDevice = new Label();
        TextBox txtToolSerial = new TextBox();
        TextBox txtToolFirmware = new TextBox();
        TextBox txtCalibrationDate = new TextBox();
        /// <summary>
        /// Evaluate parses this as a ushort, so only 0 to 65535 days pass; anything else throws and
        /// ends in ShowError.
        /// </summary>
        TextBox txtValidity = new TextBox { Text = "365" };
        TextBox txtGeneralInformation = new TextBox();
        TextBox txtInstrumentType = new TextBox();
        TextBox txtPowerControlUnit = new TextBox();
        TextBox txtPartNumber = new TextBox();
        TextBox txtMethodname = new TextBox();
        TextBox txtODTCSerial = new TextBox();
        TextBox txtODTCFirmware = new TextBox();
        TextBox txtLogFile = new TextBox();
        Button btnBrowse = new Button { Text = "..." };
        Button btnEvaluate = new Button { Text = "Evaluate" };
        /// <summary>
        /// Maximum 3 matches the three ShowProgress steps of Evaluate: rules read (1), result file
        /// written (2), certificate made (3).
        /// </summary>
        MyProgressBar progressBar = new MyProgressBar { Maximum = 3 };
        Label lblResult = new Label();
        /// <summary>
        /// A Windows Forms timer raises Tick on the window's thread, so DeviceTimer_Tick can change
        /// lstDevices without Invoke.
        /// </summary>
        System.Windows.Forms.Timer deviceTimer = new System.Windows.Forms.Timer { Interval = 500 };

        public ZENVATROForm()
        {
            Text = "ZENVATRO";
            ClientSize = new Size(640, 580);
            // y is the top of the next row; each AddRow moves it down by the row height plus 6 px,
            // e.g. the 80 px device list at 10 puts the next row at 96.
            int y = 10;
            AddRow("ODTCs", lstDevices, ref y, 80);
            AddRow("ODTC", lblDevice, ref y, 50);
            AddRow("ODTC serial number", txtODTCSerial, ref y);
            AddRow("Firmware Version ODTC", txtODTCFirmware, ref y);
            AddRow("Verification Tool SN", txtToolSerial, ref y);
            AddRow("Verification Tool FW", txtToolFirmware, ref y);
            AddRow("Calibration date", txtCalibrationDate, ref y);
            AddRow("Validity (days)", txtValidity, ref y);
            AddRow("General information", txtGeneralInformation, ref y);
            AddRow("Instrument type", txtInstrumentType, ref y);
            AddRow("Power Control Unit SN", txtPowerControlUnit, ref y);
            AddRow("Part number", txtPartNumber, ref y);
            AddRow("Method name", txtMethodname, ref y);
            AddRow("Measurement log", txtLogFile, ref y);
            // Narrows the log box by 40 px to make room for the 35 px browse button set 5 px to
            // its right.
            txtLogFile.Width -= 40;
            btnBrowse.SetBounds(txtLogFile.Right + 5, txtLogFile.Top, 35, txtLogFile.Height);
            // y is now below the last row, so the button, the progress bar and the result label go
            // under the whole form.
            btnEvaluate.SetBounds(170, y, 100, 25);
            progressBar.SetBounds(280, y, 340, 25);
            lblResult.SetBounds(10, y + 35, 610, 60);
            Controls.AddRange(new Control[] { btnBrowse, btnEvaluate, progressBar, lblResult });

            btnBrowse.Click += BtnBrowse_Click;
            btnEvaluate.Click += BtnEvaluate_Click;
            lstDevices.SelectedIndexChanged += LstDevices_SelectedIndexChanged;
            deviceTimer.Tick += DeviceTimer_Tick;

            // The listener exists before the timer starts, since every tick reads its DevList.
            deviceIpListener = new DeviceIpListener();
            deviceTimer.Start();
        }

        void AddRow(string caption, Control control, ref int y, int height = 20)
        {
            // The caption sits 3 px lower than its control so its text lines up with a 20 px box;
            // 155 px wide, it ends before the controls at x 170.
            Controls.Add(new Label { Text = caption, Left = 10, Top = y + 3, Width = 155 });
            control.SetBounds(170, y, 450, height);
            Controls.Add(control);
            y += height + 6;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer stops first, so no tick reads the list of a closed listener.
            deviceTimer.Stop();
            deviceIpListener.Close();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Called by PDFCreater, possibly from the evaluation thread; the dialog runs on the window's thread.
        /// </summary>
        public DialogResult ShowSaveFileDialog(SaveFileDialog dialog)
        {
            // Invoke blocks the calling thread until the dialog closes and hands back its
            // DialogResult.
            return (DialogResult)Invoke(new Func<DialogResult>(() => dialog.ShowDialog(this)));
        }

        void DeviceTimer_Tick(object sender, EventArgs e)
        {
            // Nothing happens until IsChanged is set; the flag is cleared and the new entries are
            // added under the same lock.
            lock (deviceIpListener.DevList)
            {
                if (!deviceIpListener.DevList.IsChanged) return;
                deviceIpListener.DevList.IsChanged = false;
                // Listed marks an entry once it is in the list box, so each device is added once
                // and later ticks skip it; entries are never removed.
                foreach (DeviceInfo di in deviceIpListener.DevList.DevList.Values.Where(d => !d.Listed))
                {
                    di.Listed = true;
                    lstDevices.Items.Add(di.IP + " " + di.DevId + " " + di.MAC);
                }
            }
        }

        void LstDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstDevices.SelectedItem == null) return;
            ReadDevice(IPAddress.Parse(lstDevices.SelectedItem.ToString().Split(' ')[0]));
        }

        /// <summary>
        /// Reads identification and status of the ODTC at ip over SiLA.
        /// </summary>
        public void ReadDevice(IPAddress ip)
        {
            try
            {
                // Always asks the fixed SiLAPort with no lockId; an exception from this call or
                // from GetStatus goes to the catch below.
                SiLAReturnValue ret = PMS.GetDeviceIdentification(ip, SiLAPort, null, out DeviceIdentification id);
                Status status = PMS.GetStatus(ip, SiLAPort);
                // statusText starts with a line break, so it becomes a second line of the device
                // label; the Trim on the no-identification path drops that break.
                string statusText = "\r\nState " + status.State + (status.Locked ? ", locked" : "") + "; return code " + ret.ReturnCode + " " + ret.Message;
                if (id == null)
                {
                    // Clears the kept device info; the serial and firmware boxes keep the text
                    // they held.
                    odtcDeviceInfo = new _myODTCDeviceInfo();
                    lblDevice.Text = statusText.Trim();
                    return;
                }
                // A null sub-device class list becomes an empty string, any other is joined with
                // commas.
                odtcDeviceInfo = new _myODTCDeviceInfo(id.DeviceName, id.DeviceManufacturer, id.DeviceSerialNumber, id.DeviceFirmwareVersion,
                    id.SiLADeviceClass.ToString(), id.SiLASubDeviceClass == null ? "" : string.Join(",", id.SiLASubDeviceClass),
                    id.SiLADeviceClassVersion, id.SiLAInterfaceVersion, id.Wsdl);
                txtODTCSerial.Text = odtcDeviceInfo.serial;
                txtODTCFirmware.Text = odtcDeviceInfo.fwVersion;
                lblDevice.Text = odtcDeviceInfo.name + " (" + odtcDeviceInfo.manufacturer + "), SN " + odtcDeviceInfo.serial + ", FW " + odtcDeviceInfo.fwVersion
                    + ", SiLA " + odtcDeviceInfo.siLAInterfaceVersion + statusText;
            }
            catch (Exception ex)
            {
                // Any failure leaves the empty device info and puts the exception message in the
                // device label.
                odtcDeviceInfo = new _myODTCDeviceInfo();
                lblDevice.Text = ex.Message;
            }
        }

        void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*" })
            {
                // Only OK changes the log box, so Cancel keeps the previous path.
                if (dialog.ShowDialog(this) == DialogResult.OK) txtLogFile.Text = dialog.FileName;
            }
        }

        void BtnEvaluate_Click(object sender, EventArgs e)
        {
            // The button stays disabled until Evaluate's finally enables it again, so one
            // evaluation runs at a time.
            btnEvaluate.Enabled = false;
            progressBar.Value = 0;
            lblResult.Text = "";
            // The path is read here on the window's thread and handed to the thread.
            string logFile = txtLogFile.Text;
            // A background thread does not keep the process alive once the window has closed.
            new Thread(() => Evaluate(logFile)) { IsBackground = true }.Start();
        }

        void ShowProgress(int value, string text)
        {
            // BeginInvoke posts the change without waiting, so the evaluation goes on at once; a
            // null text leaves the result label as it is.
            BeginInvoke(new Action(() =>
            {
                progressBar.Value = value;
                if (text != null) lblResult.Text = text;
            }));
        }

        /// <summary>
        /// Evaluates the log with the rules for the ODTC's serial, writes the result file beside the log
        /// and makes the certificate from the template for that serial.
        /// </summary>
        void Evaluate(string logFile)
        {
            try
            {
                uint serial;
                // A serial that does not parse leaves 0, and 0 then chooses both the rules file
                // and the certificate template.
                uint.TryParse(txtODTCSerial.Text, out serial);
                _myDataloggerDeviceInfo tool = new _myDataloggerDeviceInfo("ODTC Verification Tool", "", txtToolSerial.Text, txtToolSerial.Text,
                    txtToolFirmware.Text, txtCalibrationDate.Text, "");
                // Parsed with the invariant culture, so forms such as year-month-day or
                // month/day/year are read; a date that does not parse throws and is shown by
                // ShowError.
                DateTime calibrationDate = DateTime.Parse(tool.calibrationDate, CultureInfo.InvariantCulture);
                ushort validity = ushort.Parse(txtValidity.Text);
                // The due date is the calibration date plus the validity in days, written as
                // yyyy-MM-dd.
                tool.calibrationDueDate = calibrationDate.AddDays(validity).ToString("yyyy-MM-dd");

                // The rules file is chosen by the ODTC serial; its VersionStr goes into the
                // logistic data as the rules version.
                MyXMLData rules = new XMLReader().getXMLData(new _AnalysisRule("AnalysisRule").GetFilename(serial));
                ShowProgress(1, null);

                LogisticData logisticData = new LogisticData
                {
                    GeneralInformation = txtGeneralInformation.Text,
                    ODTCVerificationToolSN = tool.serialSystem,
                    ODTCVerificationToolFWVersion = tool.fwVersion,
                    SoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    CalibrationDate = tool.calibrationDate,
                    CalibrationDueDate = tool.calibrationDueDate,
                    AnalysisRulesVersion = rules.VersionStr,
                    InstrumentType = txtInstrumentType.Text,
                    PowerControlUnitSerialNumber = txtPowerControlUnit.Text,
                    ODTCSerialNumber = txtODTCSerial.Text,
                    PartNumber = txtPartNumber.Text,
                    FirmwareVersionODTC = txtODTCFirmware.Text,
                    FirmwareVersionSILA = odtcDeviceInfo.siLAInterfaceVersion,
                    RawDateFilename = Path.GetFileName(logFile),
                    DateOfMeasurement = File.GetLastWriteTime(logFile).ToString("yyyy-MM-dd"),
                    Methodname = txtMethodname.Text
                };

                // The result file sits beside the log: "C:\logs\run.csv" gives
                // "C:\logs\run_Result.txt".
                string resultFile = Path.ChangeExtension(logFile, null) + "_Result.txt";
                var fields = new XFDFWriter('\t').getData(rules, logFile, logisticData, resultFile, calibrationDate, validity, '\t');
                // First throws when no field is named "Endergebnis"; the general catch then shows
                // that message.
                string finalResult = fields.First(f => f.Name == "Endergebnis").Value;
                ShowProgress(2, finalResult);

                // The template is chosen by the same serial as the rules; the PDF name comes from
                // the log name without folder, e.g. "run_Certificate.pdf", and the form is passed
                // so PDFCreater can use ShowSaveFileDialog.
                PDFCreater pdfCreater = new PDFCreater { PdfTemplateName = new _CertificationTemplate("CertificationTemplate").GetFilename(serial) };
                string pdf = pdfCreater.createPDF(fields, Path.GetFileNameWithoutExtension(logFile) + "_Certificate.pdf", true, this);
                ShowProgress(3, finalResult + "\r\n" + resultFile + "\r\n" + pdf);
            }
            catch (ZENVATROException ex)
            {
                ShowError(ex.EMsg);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
            finally
            {
                // Runs after success and failure alike; BeginInvoke is needed because the button
                // belongs to the window's thread.
                BeginInvoke(new Action(() => btnEvaluate.Enabled = true));
            }
        }

        void ShowError(string text)
        {
            // Invoke waits until the message box is closed, so the button is enabled again only
            // after the error has been dismissed.
            Invoke(new Action(() => MessageBox.Show(this, text, "ZENVATRO", MessageBoxButtons.OK, MessageBoxIcon.Error)));
        }
    }
}
