/*
 * Evaluates a CSV sensor log over a time window. getAveragePelnorix, getDifference and getTime
 * each find the header row and read every data row. They then rewrite the time column through
 * TimeDiffValue and locate a start row and an end row for the window. The two value readers reduce
 * the five sensor readings of each row in that window to one number, while getTime returns the
 * window's times. getSlope, getMin and getMax then work on the lists these methods return. All
 * methods share instance lists, so calls on one instance must not overlap.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;

namespace ZENVATRO
{
    public class SensorLogEvaluator : LidAnalyzer
    {

        /// <summary>
        /// Filled and returned by getTime, so the list a caller holds is cleared and refilled by
        /// the next getTime call on this instance.
        /// </summary>
        private List<string> timesInInterval = new List<string>();

        /// <summary>
        /// Raw text of the third, fourth and fifth chosen sensor columns, one entry per data row;
        /// the first two chosen columns go to firstLidValues and secondLidValues.
        /// </summary>
        List<string> s3 = new List<string>();
        List<string> s4 = new List<string>();
        List<string> s5 = new List<string>();

        /// <summary>
        /// Parsed readings of those columns for the window rows only, aligned index by index with
        /// s1Value and s2Value.
        /// </summary>
        List<double> s3Value = new List<double>();
        List<double> s4Value = new List<double>();
        List<double> s5Value = new List<double>();

        /// <summary>
        /// Berechnung des Mittelwertes
        /// </summary>
        /// <param name="file">Logdateiname</param>
        /// <param name="starttime">Startzeit für den Intervall</param>
        /// <param name="stoptime">Endzeit für den intervall</param>
        /// <returns>Mittelwert zwischen zwischen den 5 Sensoren</returns>
        public List<double> getAveragePelnorix(string file, string starttime, string stoptime)
        {         
            // Every working list is reset first because they are instance state reused by the
            // other readers; without this, rows from an earlier file would be appended to the new
            // ones.
            average.Clear();
            zeit.Clear();
            index.Clear();  
            intervall.Clear();
            average.Clear();
            firstLidValues.Clear();
            secondLidValues.Clear();
            s3.Clear();
            s4.Clear();
            s5.Clear();
            s1Value.Clear();
            s2Value.Clear();
            s3Value.Clear();
            s4Value.Clear();
            s5Value.Clear();

            if(cellValue != null)
                Array.Clear(cellValue, 0, cellValue.Length);
        
            FileInfo fileInfo = new FileInfo(@file);
            IsFileLocked(fileInfo);
        
            using StreamReader str = new StreamReader(@file);         //streamReader für Dateien

            rowValue = str.ReadLine();
            cellValue = rowValue.Split(csvTrennzeichen);

            // Array Contains matches a whole cell, so the header row needs a cell that is exactly
            // "Zeit" and earlier lines are skipped; if no such row exists the loop stops at end of
            // file and the last line read is used as the header.
            while(cellValue.Contains("Zeit") != true)
            {           
                rowValue = str.ReadLine();  
                if(rowValue == null) break;  // Prüfung auf das Dateiende, falls die Überschrift in der Datei nicht existieren sollte
                cellValue = rowValue.Split(csvTrennzeichen);
            }

            foreach (string cell in cellValue)
            {
                string scan = "Scan"; string z = "Zeit";
                string umwTemp = "Umgebungstemperatur";
                string log = "L";

                // A header cell counts as a sensor column unless it contains Scan, Zeit,
                // Umgebungstemperatur or an uppercase L anywhere (string.Contains is
                // case-sensitive); Array.IndexOf returns the first cell with equal text, so two
                // identical sensor headers both give the first one's position.
                if (cell.Contains(scan) != true && cell.Contains(z) != true && cell.Contains(umwTemp) != true && cell.Contains(log) != true)
                    index.Add(Array.IndexOf(cellValue, cell));      
            }

            // Exactly five sensor columns are required, since each data row is read at index[0] to
            // index[4].
            if (index.Count < 5)
                throw new InvalidNumberOfColumnException("In der Logdatei wurden Daten von weniger als fünf Sensoren gefunden. Eine Auswertung ist nicht möglich.");

            if (index.Count > 5)
                throw new InvalidNumberOfColumnException("In der Logdatei wurden Daten von mehr als fünf Sensoren gefunden. Eine Auswertung ist nicht möglich.");

            while (str.Peek() != -1)
            {
                rowValue = str.ReadLine();                
                cellValue = rowValue.Split(csvTrennzeichen);

                // The time is taken from column 1 wherever the Zeit header sits, and every data
                // row must have a cell at column 1 and at each chosen index or the indexer throws.
                time = cellValue[1];
                zeit.Add(time);

                firstLidValues.Add(cellValue[index[0]]);
                secondLidValues.Add(cellValue[index[1]]);
                s3.Add(cellValue[index[2]]);
                s4.Add(cellValue[index[3]]);
                s5.Add(cellValue[index[4]]);
            }

            // Needs at least one data row, or zeit[0] throws. Each later entry is replaced by
            // TimeDiffValue's result against the first entry, and entry 0 by newStartTime. After
            // that, every entry must parse with TimeSpan.Parse and be at least eight characters
            // long.
            sTime = zeit[0];
                    
            for (int i = 1; i < zeit.Count; i++)
            {
                eTime = zeit[i];
                string diffTime = TimeDiffValue(sTime, eTime);

                zeit[i] = diffTime;
            }

            str.Close();          
            zeit[0] = newStartTime;
            
            // Only entries whose first eight characters equal starttime's (e.g. "00:01:00" of
            // "00:01:00.500") are checked, and the first of them at or after starttime gives the
            // start row. With samples 00:01:00.200 and 00:01:00.700, the first is passed over and
            // the second's index is added. IndexOf returns the first row with the same text.
            foreach(string value in zeit)
            { 
                if(value.Substring(0,8) == starttime.Substring(0,8))
                {
                    if(TimeSpan.Parse(value) < TimeSpan.Parse(starttime))
                        timeIndex = zeit.IndexOf(value);
                                        
                    else
                    {
                        timeIndex = zeit.IndexOf(value);
                        intervall.Add(timeIndex);
                        break;
                    }
                }              
            }

            // If no sample in starttime's second reached it (or none fell in it), the start is the
            // first sample at or after starttime.
            timeIndex = zeit.FindIndex(z => TimeSpan.Parse(z) >= TimeSpan.Parse(starttime));
            if(intervall.Any() == false)
                intervall.Add(timeIndex);

            // The end search works the same way against stoptime and adds the end row as the
            // second entry of intervall.
            foreach(string value in zeit)
            {
               if(value.Substring(0,8) == stoptime.Substring(0,8))
               {
                   if(TimeSpan.Parse(value) < TimeSpan.Parse(stoptime))
                       timeIndex = zeit.IndexOf(value);

                   else
                   {
                       timeIndex = zeit.IndexOf(value);
                       intervall.Add(timeIndex);
                       break;
                   }
               }               
            }

            // Same fallback for the end; the end sample itself is included in the window. A log that
            // ends before stoptime adds no end and is reported as too short.
            timeIndex = zeit.FindIndex(z => TimeSpan.Parse(z) >= TimeSpan.Parse(stoptime));
            if(intervall.Count() == 1 && timeIndex >= 0)
                intervall.Add(timeIndex);

            if(intervall.Count() < 2)
                throw new FileLengthException("Die Datei ist zu kurz. Bitte überprüfen Sie ob der Messvorgang frühzeitig abgebrochen wurde.");

            // Both bounds are row indexes into zeit and the sensor lists, and the window is
            // inclusive: start 3 and end 7 give five rows.
            startTimeIndex = intervall[0];
            endTimeIndex = intervall[1];

            for(int i = startTimeIndex; i <= endTimeIndex; i++)
            {
                s1Value.Add(Convert.ToDouble(firstLidValues[i]));
                s2Value.Add(Convert.ToDouble(secondLidValues[i]));
                s3Value.Add(Convert.ToDouble(s3[i]));
                s4Value.Add(Convert.ToDouble(s4[i]));
                s5Value.Add(Convert.ToDouble(s5[i]));
            }

            // Each row's five readings are averaged with equal weight in the reused value list:
            // 10, 12, 14, 16 and 18 give 14.
            for(int i = 0; i < s1Value.Count; i++)
            {
                value.Clear();
                value.Add(s1Value[i]);
                value.Add(s2Value[i]); 
                value.Add(s3Value[i]); 
                value.Add(s4Value[i]);
                value.Add(s5Value[i]);

                average.Add(value.Average());    
            }

            // A copy, so later calls that clear the field (getDifference, getSlope) leave the
            // caller's list intact.
            return average.ToList();
        }
        /// <summary>
        /// Berechnung der Differenz
        /// </summary>
        /// <param name="file">Logdateiname</param>
        /// <param name="starttime">Startzeit für den Intervall</param>
        /// <param name="stoptime">Endzeit für den Intervall</param>
        /// <returns>Differenz der Sensorwerte</returns>
        public List<double> getDifference(string file, string starttime, string stoptime)
        {
            // Same reset as in getAveragePelnorix, plus difference, which is the list this method
            // fills and returns.
            difference.Clear();
            average.Clear();
            zeit.Clear();
            index.Clear();
            intervall.Clear();
            average.Clear();
            firstLidValues.Clear();
            secondLidValues.Clear();
            s3.Clear();
            s4.Clear();
            s5.Clear();
            s1Value.Clear();
            s2Value.Clear();
            s3Value.Clear();
            s4Value.Clear();
            s5Value.Clear();
                       
            if(cellValue != null)
                Array.Clear(cellValue, 0, cellValue.Length);
        
            FileInfo fileInfo = new FileInfo(@file);
            IsFileLocked(fileInfo);

            using StreamReader str = new StreamReader(@file);         //streamReader für Dateien

            rowValue = str.ReadLine();
            cellValue = rowValue.Split(csvTrennzeichen);

            // Unlike getAveragePelnorix, this loop has no end-of-file check before the split.
            while(cellValue.Contains("Zeit") != true)
            {           
                rowValue = str.ReadLine();
                cellValue = rowValue.Split(csvTrennzeichen);
            }
                  
            foreach (string cell in cellValue)
            {
                string scan = "Scan"; string z = "Zeit";
                string umwTemp = "Umgebungstemperatur"; 
                string log = "L";
 
                // Columns are chosen as in getAveragePelnorix but with no count check; any sensor
                // columns after the fifth are ignored.
                if (cell.Contains(scan) != true && cell.Contains(z) != true && cell.Contains(umwTemp) != true && cell.Contains(log) != true)
                    index.Add(Array.IndexOf(cellValue, cell));         
            }

            while (str.Peek() != -1)
            {
                rowValue = str.ReadLine();                
                cellValue = rowValue.Split(csvTrennzeichen);

                time = cellValue[1];
                zeit.Add(time);

                // With fewer than five sensor columns, index[4] throws ArgumentOutOfRangeException
                // on the first data row.
                firstLidValues.Add(cellValue[index[0]]);
                secondLidValues.Add(cellValue[index[1]]);
                s3.Add(cellValue[index[2]]);
                s4.Add(cellValue[index[3]]);
                s5.Add(cellValue[index[4]]);
            }

            sTime = zeit[0];
                    
            for (int i = 1; i < zeit.Count; i++)
            {
                eTime = zeit[i];
                string diffTime = TimeDiffValue(sTime, eTime);

                zeit[i] = diffTime;
            }
            
            str.Close();           
            zeit[0] = newStartTime;
           
            foreach(string value in zeit)
            { 
                if(value.Substring(0,8) == starttime.Substring(0,8))
                {
                    if(TimeSpan.Parse(value) < TimeSpan.Parse(starttime))
                        timeIndex = zeit.IndexOf(value);
                                        
                    else
                    {
                        timeIndex = zeit.IndexOf(value);
                        intervall.Add(timeIndex);
                        break;
                    }
                }              
            }

            timeIndex = zeit.FindIndex(z => TimeSpan.Parse(z) >= TimeSpan.Parse(starttime));
            if(intervall.Any() == false)
                intervall.Add(timeIndex);

            foreach(string value in zeit)
            {
               if(value.Substring(0,8) == stoptime.Substring(0,8))
               {
                   if(TimeSpan.Parse(value) < TimeSpan.Parse(stoptime))
                       timeIndex = zeit.IndexOf(value);

                   else
                   {
                       timeIndex = zeit.IndexOf(value);
                       intervall.Add(timeIndex);
                       break;
                   }
               }               
            }

            timeIndex = zeit.FindIndex(z => TimeSpan.Parse(z) >= TimeSpan.Parse(stoptime));
            if(intervall.Count() == 1 && timeIndex >= 0)
                intervall.Add(timeIndex);

            if(intervall.Count() < 2)
                throw new FileLengthException("Die Datei ist zu kurz. Bitte überprüfen Sie ob der Messvorgang frühzeitig abgebrochen wurde.");

            startTimeIndex = intervall[0];
            endTimeIndex = intervall[1];
            for(int i = startTimeIndex; i <= endTimeIndex; i++)
            {
                s1Value.Add(Convert.ToDouble(firstLidValues[i]));
                s2Value.Add(Convert.ToDouble(secondLidValues[i]));
                s3Value.Add(Convert.ToDouble(s3[i]));
                s4Value.Add(Convert.ToDouble(s4[i]));
                s5Value.Add(Convert.ToDouble(s5[i]));
            }

            for(int i = 0; i < s1Value.Count; i++)
            {
                diff.Clear();
                diff.Add(s1Value[i]);
                diff.Add(s2Value[i]); 
                diff.Add(s3Value[i]); 
                diff.Add(s4Value[i]);
                diff.Add(s5Value[i]);
    
                // The spread of a row is its highest minus its lowest reading: 10, 12, 14, 16 and
                // 18 give 8.
                difference.Add(diff.Max() - diff.Min());   
            }

            // The field itself is returned, so the caller's list is cleared and refilled by the
            // next getDifference call on this instance.
            return difference;
        }
        /// <summary>
        /// Berechnung des Minwertes
        /// </summary>
        /// <param name="value">Sensowert</param>
        /// <returns>Minwert der SensorWerte</returns>
        public double getMin(List<double> value)
        {
            // Enumerable.Min throws InvalidOperationException when the list is empty.
            return value.Min();
        }
        /// <summary>
        /// Abholen von Zeiteinträgen in der Logdatei
        /// </summary>
        /// <param name="file">Dateiname</param>
        /// <param name="starttime">Startzeit für den Intervall</param>
        /// <param name="stoptime">Endzeit für den Intervall</param>
        /// <returns>Zeiteintraege in der Logdatei</returns>
        public List<string> getTime(string file, string starttime, string stoptime)
        {
            // Only the time lists are reset here; the sensor lists filled by the other readers are
            // left as they are.
            timesInInterval.Clear();
            zeit.Clear();
            intervall.Clear();

            if(cellValue != null)
                Array.Clear(cellValue, 0, cellValue.Length);

            FileInfo fileInfo = new FileInfo(@file);
            IsFileLocked(fileInfo);

            using StreamReader str = new StreamReader(@file);         //streamReader für Dateien

            rowValue = str.ReadLine();
            cellValue = rowValue.Split(csvTrennzeichen);

            // There is no end-of-file check here, so a file without a cell exactly "Zeit" throws
            // once ReadLine returns null and Split is called on it.
            while(cellValue.Contains("Zeit") != true)
            {           
                rowValue = str.ReadLine();
                cellValue = rowValue.Split(csvTrennzeichen);
            }

            string t = "Zeit";
            // Here the time column is the position of the exact "Zeit" header, where the value
            // readers use column 1. This local index hides the index list that the other methods
            // use.
            int index = Array.IndexOf(cellValue, t);

            while (str.Peek() != -1)
            {
                rowValue = str.ReadLine();                
                cellValue = rowValue.Split(csvTrennzeichen);
                              
                time = cellValue[index];             
                zeit.Add(time);
            }

            sTime = zeit[0];
                    
            for (int i = 1; i < zeit.Count; i++)
            {
                eTime = zeit[i];
                string diffTime = TimeDiffValue(sTime, eTime);

                zeit[i] = diffTime;
            }
            
            str.Close();           
            zeit[0] = newStartTime;

            foreach(string value in zeit)
            { 
                if(value.Substring(0,8) == starttime.Substring(0,8))
                {
                    if(TimeSpan.Parse(value) < TimeSpan.Parse(starttime))
                        timeIndex = zeit.IndexOf(value);
                    else
                    {
                        timeIndex = zeit.IndexOf(value);
                        intervall.Add(timeIndex);
                        break;
                    }
                }              
            }

            timeIndex = zeit.FindIndex(z => TimeSpan.Parse(z) >= TimeSpan.Parse(starttime));
            if(intervall.Any() == false)
                intervall.Add(timeIndex);

            foreach(string value in zeit)
            {
               if(value.Substring(0,8) == stoptime.Substring(0,8))
               {
                   if(TimeSpan.Parse(value) < TimeSpan.Parse(stoptime))
                       timeIndex = zeit.IndexOf(value);
                   else
                   {
                       timeIndex = zeit.IndexOf(value);
                       intervall.Add(timeIndex);
                       break;
                   }
               }               
            }

            timeIndex = zeit.FindIndex(z => TimeSpan.Parse(z) >= TimeSpan.Parse(stoptime));
            if(intervall.Count() == 1 && timeIndex >= 0)
                intervall.Add(timeIndex);

            if(intervall.Count() < 2)
                throw new FileLengthException("Die Datei ist zu kurz. Bitte überprüfen Sie ob der Messvorgang frühzeitig abgebrochen wurde.");

            startTimeIndex = intervall[0];
            endTimeIndex = intervall[1];

            // intervall is emptied after its two bounds are copied, so it holds nothing once
            // getTime returns.
            intervall.Clear();

            // The returned strings are the rewritten times, in the form TimeSpan.Parse reads, for
            // rows startTimeIndex through endTimeIndex inclusive.
            for(int i = startTimeIndex; i <= endTimeIndex; i++)
            {
                timesInInterval.Add(zeit[i]);
            }

            return timesInInterval;
        }
        /// <summary>
        /// Berechnung der Steigung
        /// </summary>
        /// <param name="time">Zeitintervall-Liste</param>
        /// <param name="value">Sensorwert-Liste</param>
        /// <returns>Steigung zwischen den Sensorwerte</returns>
        public double getSlope(List<string> time, List<double> value)
        {
            // The shared average list is emptied and reused to hold the step slopes.
            average.Clear();

            double avg;

            // Each step's slope is the value change over the seconds between the two times, and
            // time must have at least as many entries as value. Values 10, 12 and 16 at 00:00:00,
            // 00:00:01 and 00:00:03 give steps of 2 and 2.
            for(int i=0; i < value.Count-1; i++)
            {
                TimeSpan a = TimeSpan.Parse(time[i]);
                TimeSpan b = TimeSpan.Parse(time[i+1]);

                // Equal consecutive times give zero seconds, and the double division then yields
                // infinity or NaN instead of throwing.
                TimeSpan c = b.Subtract(a);

                avg = (value[i+1] - value[i])/c.TotalSeconds;
                average.Add(avg);
            }

            // With fewer than two values no step is added and Average throws
            // InvalidOperationException. The mean step slope is returned as a magnitude, so -1.5
            // becomes 1.5.
            avg = average.Average();

            if(avg < 0)
                avg = -avg;

            return avg;
        }
        /// <summary>
        /// Berechnung der Steigung
        /// </summary>
        /// <param name="value1">Sensorwert1</param>
        /// <param name="value2">Sensorwert2</param>
        /// <param name="startT">Startzeit</param>
        /// <param name="stopT">Endzeit</param>
        /// <returns>Steigung zwischen den Sensorwerte</returns>
        public double getSlope(double value1, double value2, string startT, string stopT)
        {
            // Unlike the list overload, this keeps the sign: going from 10 at 00:00:00 to 16 at
            // 00:00:03 gives 2, and from 16 to 10 gives -2. Equal times divide by zero seconds.
            TimeSpan a = TimeSpan.Parse(startT);
            TimeSpan b = TimeSpan.Parse(stopT);
            TimeSpan c = b.Subtract(a);

            double seconds = c.TotalSeconds;
            diffValue = value2 - value1;

            return diffValue/seconds;
        }
        /// <summary>
        /// Holds only the last value change computed by the two-value getSlope.
        /// </summary>
        private double diffValue;
        /// <summary>
        /// Berechnung des Maxwertes
        /// </summary>
        /// <param name="value">Sensorwert</param>
        /// <returns>Maxwert der SensorWerte</returns>
        public double getMax(List<double> value)
        {
            // Like getMin, this throws InvalidOperationException on an empty list.
            return value.Max();
        }
    }
}
