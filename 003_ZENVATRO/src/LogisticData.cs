/*
 * Holds the descriptive text fields of a result certificate; XFDFWriter.setLogisticData copies
 * them into its entry list and the result-file header. Every field starts as an empty string.
 */
namespace ZENVATRO
{
    using System.Windows.Forms;

    public class LogisticData
    {
        public string GeneralInformation = "";
        public string ODTCVerificationToolSN = "";
        public string ODTCVerificationToolFWVersion = "";
        public string SoftwareVersion = "";
        public string CalibrationDate = "";
        public string CalibrationDueDate = "";
        public string AnalysisRulesVersion = "";
        public string InstrumentType = "";
        public string PowerControlUnitSerialNumber = "";
        public string ODTCSerialNumber = "";
        public string PartNumber = "";
        public string FirmwareVersionODTC = "";
        public string FirmwareVersionSILA = "";
        public string RawDateFilename = "";
        public string DateOfMeasurement = "";
        /// <summary>
        /// Used only in the result-file text, not as an entry in the list.
        /// </summary>
        public string Methodname = "";
    }
}
