/*
 * Holds two plain data records for a datalogger: device identity strings with a validity flag, and
 * the non-volatile content of the device, with its identity strings, a calibration date, a sensor
 * table and drift values. Neither class has behaviour beyond its constructors and public fields.
 */
using System;

namespace ZENVATRO
{
    /// <summary>
    /// valid is false only after the parameterless constructor, which empties every string; the
    /// seven-argument constructor sets it true without checking its arguments, so a valid instance
    /// can still hold null or empty strings.
    /// </summary>
    public class _myDataloggerDeviceInfo
    {
        public bool valid;
        public string name;
        public string manufacturer;
        public string serialBoard;
        public string serialSystem;
        public string fwVersion;
        public string calibrationDate;
        public string calibrationDueDate;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public _myDataloggerDeviceInfo()
        {
            valid = false;
            name = string.Empty;
            manufacturer = string.Empty;
            serialBoard = string.Empty;
            serialSystem = string.Empty;
            fwVersion = string.Empty;
            calibrationDate = string.Empty;
            calibrationDueDate = string.Empty;
        }
        public _myDataloggerDeviceInfo(string Name, string Manufacturer, string SerialBoard, string SerialSystem, string FwVersion,
            string CalibrationDate, string CalibrationDueDate)
        {
            valid = true;
            name = Name;
            manufacturer = Manufacturer;
            serialBoard = SerialBoard;
            serialSystem = SerialSystem;
            fwVersion = FwVersion;
            calibrationDate = CalibrationDate;
            calibrationDueDate = CalibrationDueDate;
        }
    }

    public class _NVRamContent
    {
        public string FileVersion = "";
        public string SerialSystem = "";
        public string SerialBoard = "";
        public string FirmwareVersion = "";
        public string CalibrationUser = "";
        public DateTime CalibrationDate = new DateTime(2000, 1, 1, 0, 0, 0);
        /// <summary>
        /// Each instance gets its own 8-by-2 table with every element 0.0 until filled.
        /// </summary>
        public double[,] Sensor = new double[8, 2];
        public double DriftGain = 1.0;
        public double DriftOffset = 0.0;
        public double Drift0Temperature = 20.0;

    }
}
