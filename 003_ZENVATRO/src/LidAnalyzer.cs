/*
 * Reads a delimited log with two lid columns and turns the rows between a start and a stop time
 * into one number per row. Both file methods clear the list fields, wait until the file opens
 * exclusively, skip to the header row with a "Zeit" cell, find the lid columns, then collect each
 * row's time and both readings. Row times are rebased to elapsed time since the first row, so
 * starttime and stoptime are offsets such as "00:05:00" that bound an inclusive window. The list
 * methods reduce a result to one value. Working data lives in fields, so calls on one instance
 * must not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

namespace ZENVATRO
{
    public class LidAnalyzer
    {
        protected string rowValue;
        /// <summary>
        /// Cells of the row read last; both file methods reuse it and blank it before reading.
        /// </summary>
        protected string[] cellValue;
        protected string sTime;
        protected string eTime;
        protected string time;
        protected string newEndTime;
        protected int startTimeIndex;
        protected int endTimeIndex;

        private string l1, l2;

        /// <summary>
        /// Scratch list holding one row's two readings so Average yields their mean; the parameter
        /// of the same name in the list methods hides it.
        /// </summary>
        protected List<double> value = new List<double>();

        protected List<double> s1Value = new List<double>();

        protected List<double> s2Value = new List<double>();

        /// <summary>
        /// Header positions of the lid columns in header order; the first two are read as lid 1 and
        /// lid 2.
        /// </summary>
        protected List<int> index = new List<int>();

        /// <summary>
        /// Label given to the first row after rebasing; it has eight characters, as the
        /// Substring(0, 8) tests require.
        /// </summary>
        protected string newStartTime = "00:00:00";

        /// <summary>
        /// One time string per data row: the raw timestamp while reading, elapsed time after
        /// rebasing.
        /// </summary>
        protected List<string> zeit = new List<string>();

        protected List<string> firstLidValues = new List<string>();

        protected List<string> secondLidValues = new List<string>();

        protected List<int> intervall = new List<int>();

        protected List<double> average = new List<double>();

        protected List<double> difference = new List<double>();

        protected List<double> diff = new List<double>();

        protected double mittelwert;

        protected int timeIndex;

        /// <summary>
        /// Cell separator for every split; tab unless a caller changes it before a call.
        /// </summary>
        public char csvTrennzeichen = '\t';

        /// <summary>
        /// Returns the mean of the two lid readings for every row from the start row to the end
        /// row, both included, in file order. Throws InvalidNumberOfColumnException unless exactly
        /// two lid columns are found, and FileLengthException when no end row exists.
        /// </summary>
        public List<double> getAverageLid(string file, string starttime, string stoptime)
        {
            // The lists are fields holding the last call's data, so they are emptied first; value
            // is cleared per row instead.
            average.Clear();
            firstLidValues.Clear();
            secondLidValues.Clear();
            s1Value.Clear();
            s2Value.Clear();
            index.Clear();
            zeit.Clear();
            intervall.Clear();

            if (cellValue != null)
            {
                Array.Clear(cellValue, 0, cellValue.Length);
            }

            FileInfo theSourceFile = new FileInfo(file);
            // Returns only once the file can be opened with no sharing.
            IsFileLocked(theSourceFile);

            using (StreamReader sr = new StreamReader(file))
            {

                rowValue = sr.ReadLine();
                // An empty file leaves rowValue null, and Split then throws
                // NullReferenceException.
                cellValue = rowValue.Split(csvTrennzeichen);

                // Skips preamble lines until the header row holding a "Zeit" cell. A file without
                // one stops at its end, and its last row then finds no lids below.
                while (!cellValue.Contains("Zeit"))
                {
                    rowValue = sr.ReadLine();
                    if (rowValue == null) break;
                    cellValue = rowValue.Split(csvTrennzeichen);
                }

                foreach (string word in cellValue)
                {
                    // Contains is case-sensitive, and any header cell with a capital L counts,
                    // which already covers "LID". A header text seen twice adds its first position
                    // twice, as IndexOf finds the first match.
                    if (word.Contains("LID") || (word.Contains("L")))
                    {
                        index.Add(Array.IndexOf(cellValue, word));
                    }
                }

                if (index.Count < 2)
                {
                    throw new InvalidNumberOfColumnException("In der Logdatei wurden Daten von weniger als zwei Lids gefunden. Eine Auswertung ist nicht möglich.");
                }

                if (index.Count > 2)
                {
                    throw new InvalidNumberOfColumnException("In der Logdatei wurden Daten von mehr als zwei Lids gefunden. Eine Auswertung ist nicht möglich.");
                }

                // Peek returns -1 at end of stream, so every line after the header becomes a data
                // row, blank ones included.
                while (sr.Peek() != -1)
                {
                    rowValue = sr.ReadLine();
                    cellValue = rowValue.Split(csvTrennzeichen);
                    // The second cell holds the timestamp; a row with fewer cells than the lid
                    // columns need throws IndexOutOfRangeException.
                    time = cellValue[1];
                    zeit.Add(time);
                    // Readings stay as text here and are parsed only inside the window, so rows
                    // outside it may hold anything.
                    firstLidValues.Add(cellValue[(index[0])]);
                    secondLidValues.Add(cellValue[(index[1])]);
                }

            }

            // Each later row becomes its time since the first row. Example: a first row at
            // 10:00:00:000 and a row at 10:00:05:250 on the same day give "00:00:05.2500000".
            sTime = zeit[0];

            for (int i = 1; i < zeit.Count; i++)
            {
                eTime = zeit[i];
                newEndTime = TimeDiffValue(sTime, eTime);
                zeit[i] = newEndTime;
            }

            zeit[0] = newStartTime;

            // Looks only at rows in the same whole second as starttime by comparing "hh:mm:ss"
            // prefixes, and takes the first at or after it. Example: starttime "00:00:05" with
            // rows "00:00:04.5000000", "00:00:05" gives index 1. starttime needs at least eight
            // characters.
            foreach (var currentObject in zeit)
            {
                if (currentObject.Substring(0, 8) == starttime.Substring(0, 8))
                {
                    if (TimeSpan.Parse(currentObject) < TimeSpan.Parse(starttime))
                    {
                        timeIndex = zeit.IndexOf(currentObject);
                    }
                    else
                    {
                        timeIndex = zeit.IndexOf(currentObject);
                        intervall.Add(timeIndex);
                        break;
                    }
                }
            }

            // No row reached the start time within its second (or none fell in it), so the window
            // starts at the first row at or after the start time.
            timeIndex = zeit.FindIndex(z => TimeSpan.Parse(z) >= TimeSpan.Parse(starttime));
            if (!intervall.Any())
            {
                intervall.Add(timeIndex);
            }

            foreach (var currentObject in zeit)
            {
                if (currentObject.Substring(0, 8) == stoptime.Substring(0, 8))
                {
                    if (TimeSpan.Parse(currentObject) < TimeSpan.Parse(stoptime))
                    {
                        timeIndex = zeit.IndexOf(currentObject);
                    }
                    else
                    {
                        timeIndex = zeit.IndexOf(currentObject);
                        intervall.Add(timeIndex);
                        break;
                    }
                }
            }

            // Same fallback for the stop time. A log that ends before it adds no end index.
            timeIndex = zeit.FindIndex(z => TimeSpan.Parse(z) >= TimeSpan.Parse(stoptime));
            if (intervall.Count() == 1 && timeIndex >= 0)
            {
                intervall.Add(timeIndex);
            }

            if (intervall.Count() < 2)
            {
                throw new FileLengthException("Die Datei ist zu kurz. Bitte überprüfen Sie ob der Messvorgang frühzeitig abgebrochen wurde.");
            }

            // Both bounds are included, so a start and end on the same row give one value.
            startTimeIndex = intervall[0];
            endTimeIndex = intervall[1];

            for (int i = startTimeIndex; i <= endTimeIndex; i++)
            {
                l1 = firstLidValues[i];
                l2 = secondLidValues[i];
                s1Value.Add(Convert.ToDouble(l1));
                s2Value.Add(Convert.ToDouble(l2));
            }

            for (int i = 0; i < s1Value.Count; i++)
            {
                value.Clear();
                value.Add(s1Value[i]);
                value.Add(s2Value[i]);

                // Example: readings 3.0 and 5.0 give 4.0.
                average.Add(value.Average());
            }

            // A copy, so later calls that clear the field leave the caller's list intact.
            return average.ToList();
        }

        /// <summary>
        /// Calculates the average of all Sensors and all Measurements of all Intervals
        /// </summary>
        /// <returns>the average</returns>
        public double calculateAverageAllSensorsMeasurementAllIntervals(List<double> value)
        {
            // Average throws InvalidOperationException on an empty list; the result is also kept
            // in mittelwert.
            mittelwert = value.Average();

            return mittelwert;
        }

        /// <summary>
        /// Same reading and window search as getAverageLid, but yields the spread of the two
        /// readings per row, which is their absolute difference.
        /// </summary>
        public List<double> getDifferenceMaxToMin(string file, string starttime, string stoptime)
        {
            difference.Clear();
            average.Clear();
            zeit.Clear();
            index.Clear();
            intervall.Clear();
            average.Clear();
            firstLidValues.Clear();
            secondLidValues.Clear();
            s1Value.Clear();
            s2Value.Clear();

            if (cellValue != null)
            {
                Array.Clear(cellValue, 0, cellValue.Length);
            }

            FileInfo theSourceFile = new FileInfo(file);
            IsFileLocked(theSourceFile);

            using (StreamReader sr = new StreamReader(file))
            {

                rowValue = sr.ReadLine();
                cellValue = rowValue.Split(csvTrennzeichen);

                while (!cellValue.Contains("Zeit"))
                {
                    rowValue = sr.ReadLine();
                    cellValue = rowValue.Split(csvTrennzeichen);
                }

                foreach (string word in cellValue)
                {
                    if (word.Contains("LID") || (word.Contains("L")))
                    {
                        index.Add(Array.IndexOf(cellValue, word));
                    }
                }

                while (sr.Peek() != -1)
                {
                    rowValue = sr.ReadLine();
                    cellValue = rowValue.Split(csvTrennzeichen);
                    time = cellValue[1];
                    zeit.Add(time);
                    firstLidValues.Add(cellValue[(index[0])]);
                    secondLidValues.Add(cellValue[(index[1])]);
                }

            }

            sTime = zeit[0];

            for (int i = 1; i < zeit.Count; i++)
            {
                eTime = zeit[i];
                string endTimeValue = TimeDiffValue(sTime, eTime);
                zeit[i] = endTimeValue;
            }

            zeit[0] = newStartTime;

            foreach (var currentObject in zeit)
            {
                if (currentObject.Substring(0, 8) == starttime.Substring(0, 8))
                {
                    if (TimeSpan.Parse(currentObject) < TimeSpan.Parse(starttime))
                    {
                        timeIndex = zeit.IndexOf(currentObject);
                    }
                    else
                    {
                        timeIndex = zeit.IndexOf(currentObject);
                        intervall.Add(timeIndex);
                        break;
                    }
                }
            }

            timeIndex = zeit.FindIndex(z => TimeSpan.Parse(z) >= TimeSpan.Parse(starttime));
            if (!intervall.Any())
            {
                intervall.Add(timeIndex);
            }

            foreach (var currentObject in zeit)
            {
                if (currentObject.Substring(0, 8) == stoptime.Substring(0, 8))
                {
                    if (TimeSpan.Parse(currentObject) < TimeSpan.Parse(stoptime))
                    {
                        timeIndex = zeit.IndexOf(currentObject);
                    }
                    else
                    {
                        timeIndex = zeit.IndexOf(currentObject);
                        intervall.Add(timeIndex);
                        break;
                    }
                }
            }

            timeIndex = zeit.FindIndex(z => TimeSpan.Parse(z) >= TimeSpan.Parse(stoptime));
            if (intervall.Count() == 1 && timeIndex >= 0)
            {
                intervall.Add(timeIndex);
            }

            startTimeIndex = intervall[0];
            endTimeIndex = intervall[1];

            for (int i = startTimeIndex; i <= endTimeIndex; i++)
            {
                s1Value.Add(Convert.ToDouble(firstLidValues[i]));
                s2Value.Add(Convert.ToDouble(secondLidValues[i]));
            }


            for (int i = 0; i < s1Value.Count; i++)
            {
                diff.Clear();
                diff.Add(s1Value[i]);
                diff.Add(s2Value[i]);
                // Example: readings 3.0 and 5.0 give 2.0, as do 5.0 and 3.0.
                difference.Add(diff.Max() - diff.Min());
            }

            // Returns the field itself, not a copy, so the next call clears the list the caller
            // holds.
            return difference;
        }

        /// <summary>
        /// Calculates the uniformity of one gauging
        /// </summary>
        public double getUniformity(List<double> value)
        {
            mittelwert = value.Average();
            return mittelwert;
        }

        /// <summary>
        /// Calculates the precision for one gauging
        /// </summary>
        public double getPrecision(List<double> value)
        {

            // Example: 2.0, 4.5 and 3.0 give 2.5; an empty list throws InvalidOperationException.
            return value.Max() - value.Min();
        }

        /// <summary>
        /// Opening with FileShare.None fails while any other handle is open; the stream is closed
        /// at once, so this only tests the lock.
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
                System.Windows.Forms.MessageBox.Show("The file you have chosen is in use. Please close the file.");
                // Retries after each message with no limit. Each retry adds stack depth until the
                // file is released. A missing file is no lock: its exception goes to the caller.
                IsFileLocked(file);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Method to calculate the timespan between starttime and endtime
        /// </summary>
        public string TimeDiffValue(string start, string end)
        {
            // Both strings must match this exact pattern, with a colon before the milliseconds, or
            // ParseExact throws FormatException.
            DateTime startTime = DateTime.ParseExact(start, "dd.MM.yyyy HH:mm:ss:fff", CultureInfo.InvariantCulture);
            DateTime endTime = DateTime.ParseExact(end, "dd.MM.yyyy HH:mm:ss:fff", CultureInfo.InvariantCulture);

            TimeSpan span = endTime.Subtract(startTime);

            // Constant format [-][d.]hh:mm:ss[.fffffff]: a whole-second gap has no fraction, an
            // earlier end gets a minus, and a day or more adds a "d." prefix that shifts the
            // compared hh:mm:ss part.
            return span.ToString();
        }
    }
}
