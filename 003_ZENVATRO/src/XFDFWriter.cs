/*
 * Evaluates a CSV measurement log against the analyses read from a rules file and reports the
 * outcome twice: as a list of named entries returned to the caller and as a text result file.
 * getData walks every analysis and computes one measured value through SensorLogEvaluator for the
 * block or LidAnalyzer for the lid. It compares that value with the limits and records a pass
 * flag, one entry group and one CSV row through saveValue, saveValueAccuracy or
 * saveValuePrecision. After the loop, setFinalResult and setLogisticData put their text in front
 * and append their entries, and WriteResultFile writes the text.
 */
namespace ZENVATRO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.IO;
    using System.Xml;

    public class XFDFWriter
    {

        #region Variablendeklaration

        public SensorLogEvaluator Block; //Berechnungsklasse für die Messwerte
        public LidAnalyzer Lid; //Lid-Berechnungsklasse

        /// <summary>
        /// Path of the CSV log from the current getData call; every evaluator call in the switch
        /// reads from it.
        /// </summary>
        private string file; //Dateiname
        private MyXFDFData xfdf = new MyXFDFData();
        private XFDFData xfdfData = new XFDFData();
        /// <summary>
        /// Every string that goes into an entry or into the result text passes through this
        /// converter first.
        /// </summary>
        private WriteUTF8 uTF8Writer = new WriteUTF8();

        /// <summary>
        /// Liste mit den Endzeitpunkten der Intervalle
        /// </summary>
        private List<string> endTimeList = new List<string>();

        /// <summary>
        /// Liste mit allen Endergebnissen aller durchgeführten Analysen.
        /// </summary>
        private List<bool> ergebnisList = new List<bool>();

        /// <summary>
        /// Liste mit allen Startzeitpunkten der Intervale.
        /// </summary>
        private List<string> startTimeList = new List<string>();

        /// <summary>
        /// Liste mit allen Grenzwerten, die beim Einlesen festgelegt werden.
        /// </summary>
        private List<double> Limit = new List<double>();

        private AuswertungXFDF auswertung1 = new AuswertungXFDF();
        private AuswertungXFDF auswertung2 = new AuswertungXFDF();
        private AuswertungXFDF auswertung3 = new AuswertungXFDF();
        private AuswertungXFDF auswertung4 = new AuswertungXFDF();
        private AuswertungXFDF auswertung5 = new AuswertungXFDF();
        private AuswertungXFDF auswertung6 = new AuswertungXFDF();
        private AuswertungXFDF auswertung7 = new AuswertungXFDF();
        private AuswertungXFDF auswertung8 = new AuswertungXFDF();

        /// <summary>
        /// Entry list filled by the save methods, setFinalResult and setLogisticData, and returned
        /// by getData. New group numbers are derived from the name of its last entry, so the order
        /// in which entries are appended matters.
        /// </summary>
        private List<AuswertungXFDF> auswertungen = new List<AuswertungXFDF>();

        OpenFileDialog open = new OpenFileDialog();
        #endregion  

        /// <summary>
        /// The separator given here only configures the two evaluators that parse the CSV log; the
        /// separator passed to getData is the one written into the result rows.
        /// </summary>
        public XFDFWriter(char Trennzeichen)
        {
            Block = new SensorLogEvaluator();
            Block.csvTrennzeichen = Trennzeichen;
            
            Lid = new LidAnalyzer();
            Lid.csvTrennzeichen = Trennzeichen;
        }

        /// <summary>
        /// dateiName must end in exactly ".csv" (an ordinal, case-sensitive comparison, so ".CSV"
        /// throws FileOpenException). Every analysis needs at least one limit and one interval, or
        /// the indexing below throws ArgumentOutOfRangeException. The returned list is the same
        /// instance as the field auswertungen.
        /// </summary>
        public List<AuswertungXFDF> getData(MyXMLData datenAusDatei, string dateiName, LogisticData CertificateLogisticData, string ResultDateiNamePfad, DateTime DataloggerCalibrationDateTime, ushort PeriodOfCalibrationValidity, char Trennzeichen)
        {
            // Collects one CSV row per analysis in loop order; the logistic data and the final
            // result are placed in front of it after the loop.
            string Resultstring = "";
            file = dateiName;
            if (Path.GetExtension(file).Equals(".csv"))
            {
                //Schleife, die öfter wiederholt wird, wenn mehrere
                //Analysen angelegt werden.
                foreach (Auswertung analyse in datenAusDatei.AnalysisList)
                {


                    //Limit zwischenspeichern, sowie für Grenzwerte in der Transition - Liste für bessere Handhabung im nachfinein
                    double limit1 = analyse.LimitList[0];

                    string result;
                    double Messwert = 0;
                    string anfang;
                    string ende;
                    double intervalMean;

                    for (int i = 0; i < analyse.LimitList.Count; i++)
                    {
                        double Grenzwert = analyse.LimitList[i];
                        Limit.Add(Grenzwert);
                    }


                    //In diese Bool- Liste wird dann bei vollständiger Verarbeitung des Auswerteabschnitts "true" oder "false" eihgefügt
                    //und jenachdem zu welchem Ergebnis die Berechnung und der anschließende Vergleich mit dem vorgegebenen Grenzwert gekommen ist.
                    bool ergebnis = true;




                    //Temporäre Methodenparameter initialisieren:
                    List<double> loggerMeanList = new List<double>();


                    //LID(Einlesen der Intervalle, Startzeit und Endzeit in Zeichenfolge umwandeln, damit diese für das Markieren genutzt werden können)

                    //StartingTime and EndingTime gets parsed in TimeSpan from the Xml duration

                    Intervall intervalZeit = analyse.IntervalList[0];
                    // Start and stop are XML durations, e.g. "PT10M" and "PT20M" become 00:10:00
                    // and 00:20:00. Their TimeSpan.ToString form ("hh:mm:ss", or "d.hh:mm:ss"
                    // beyond one day) is what the evaluators and the result rows receive. A string
                    // that is not in xs:duration form makes ToTimeSpan throw FormatException.
                    TimeSpan Start = XmlConvert.ToTimeSpan(intervalZeit.StartZeit);
                    TimeSpan Ende = XmlConvert.ToTimeSpan(intervalZeit.StopZeit);
                    // Only the first interval is checked, and equal start and stop pass. The
                    // Precision cases parse their other intervals later without this check.
                    if (Ende < Start)
                    {
                        throw new IntervalException("Bitte überprüfen Sie ob das Zeitintervall richtig eingestellt wurde.\nDer Endzeitpunkt muss größer sein als der Startzeitpunkt.");
                    }
                    string anfang1 = Start.ToString();
                    string ende1 = Ende.ToString();
                    // An AuswerteArt value without a case below adds no pass flag, no entries and
                    // no CSV row, so it cannot make the final result fail.
                    Auswerteart auswerteart = analyse.AuswerteArt;



                    //Den vorhandenen Auswerteart-Indices den Test-Samples zuweisen.
                    switch (auswerteart)
                    {
                        //Genauigkeit(Trennt Ergebnisse richtig auf)
                        case Auswerteart.AccuracyVCM:

                            // Accuracy needs a second limit, so LimitList must hold at least two
                            // values here; limit1 acts as the lower bound and limit2 as the upper
                            // bound.
                            double limit2 = analyse.LimitList[1];
                            Auswerteart auswerteartDES = Auswerteart.AccuracyVCM;



                            //First calculate average of measurement over an interval, then calculate the average of all averages
                            Messwert = Block.calculateAverageAllSensorsMeasurementAllIntervals(Block.getAveragePelnorix(file, anfang1, ende1));

                            // Inclusive bounds: with limits 94.5 and 95.5, a value of exactly 95.5
                            // passes here, while the lid accuracy case below compares strictly and
                            // fails it.
                            ergebnis = ((Messwert >= limit1) && (Messwert <= limit2));
                            //Prüfung, ob ergebnis wahr ist oder nicht
                            if (ergebnis)
                            {
                                // Each case adds exactly one flag per analysis; setFinalResult
                                // fails the whole run if any flag is false.
                                ergebnisList.Add(ergebnis);
                                result = "PASSED";
                            }
                            else
                            {
                                ergebnisList.Add(false);
                                result = "FAILED";
                            }




                            // Rounding comes after the comparison, so the pass decision uses the
                            // full value: against limit 0.5, a value of 0.504 fails yet is shown
                            // as "0.50". Math.Round rounds half to even by default, and "0.00"
                            // always prints two decimals with the current culture's decimal mark.
                            Messwert = Math.Round(Messwert, 2);
                            string valu = Messwert.ToString("0.00");
                            // Accuracy rows carry both limits and therefore one extra field (D)
                            // compared with the other cases.
                            Resultstring += saveValueAccuracy(auswerteartDES, result, limit1, limit2, valu, anfang1, ende1, auswertungen, Trennzeichen);

                            break;

                        //Einheitlichkeit
                        case Auswerteart.Uniformity:
                            auswerteartDES = Auswerteart.Uniformity;
                            // The uniformity value is built from the per-sensor differences over
                            // the interval and passes when it is at or below limit1.
                            Messwert = Block.getUniformity(Block.getDifference(file, anfang1, ende1));

                            ergebnis = (Messwert <= limit1);
                            //Prüfung, ob ergebnis wahr ist oder nicht
                            if (ergebnis)
                            {
                                ergebnisList.Add(ergebnis);
                                result = "PASSED";
                            }
                            else
                            {
                                ergebnisList.Add(false);
                                result = "FAILED";
                            }

                            
                            Messwert = Math.Round(Messwert, 2);
                            valu = Messwert.ToString("0.00");
                            Resultstring += saveValue(auswerteartDES, result, limit1,valu, anfang1, ende1, auswertungen, Trennzeichen);

                            break;

                        //Präzision
                        case Auswerteart.Precision:
                            auswerteartDES = Auswerteart.Precision;
                            // These lists are instance fields, so they still hold the intervals of
                            // any earlier Precision analysis unless they are cleared here.
                            startTimeList.Clear();
                            endTimeList.Clear();

                            // Unlike the other cases, every interval of the analysis is used.
                            // Start and stop strings are stored at the same index, so index u
                            // pairs them in the loop below.
                            foreach (Intervall intervalle in analyse.IntervalList)
                            {

                                Start = XmlConvert.ToTimeSpan(intervalle.StartZeit);
                                Ende = XmlConvert.ToTimeSpan(intervalle.StopZeit);
                                anfang = Start.ToString();
                                ende = Ende.ToString();
                                startTimeList.Add(anfang);
                                endTimeList.Add(ende);
                            }


                            loggerMeanList.Clear();

                            
                            // One mean per interval: the sensor averages of interval u are reduced
                            // to a single number, so three intervals give three means, whose
                            // spread becomes the precision value.
                            for (int u = 0; u <= analyse.IntervalList.Count - 1; u++)
                            {
                                intervalMean = Lid.calculateAverageAllSensorsMeasurementAllIntervals(Block.getAveragePelnorix(file, startTimeList[u], endTimeList[u]));
                                loggerMeanList.Add(intervalMean);
                            }
                            

                            // Only a value strictly below limit1 passes; a value equal to the
                            // limit fails.
                            Messwert = Block.getPrecision(loggerMeanList);
                            ergebnis = (Messwert < limit1);
                            //Prüfung, ob ergebnis wahr ist oder nicht
                            if (ergebnis)
                            {
                                ergebnisList.Add(ergebnis);
                                result = "PASSED";
                            }
                            else
                            {
                                ergebnisList.Add(false);
                                result = "FAILED";
                            }


                            
                            Messwert = Math.Round(Messwert, 2);
                            valu = Messwert.ToString("0.00");
                            // The row lists every start/stop pair after the value, so its field
                            // count grows with the number of intervals.
                            Resultstring += saveValuePrecision(auswerteartDES, result, limit1, valu, startTimeList, endTimeList, auswertungen, Trennzeichen);
                            break;

                        //Steigung
                        case Auswerteart.Slope:
                            auswerteartDES = Auswerteart.Slope;
                            // Time stamps and averaged readings are read over the same interval
                            // and paired by index for the slope calculation.
                            List<string> timeOfSlopeList = Block.getTime(file, anfang1, ende1).ToList();
                            List<double> PTCAverageList = Block.getAveragePelnorix(file, anfang1, ende1).ToList();
                            Messwert = Block.getSlope(timeOfSlopeList, PTCAverageList);

                            // The absolute value treats rising and falling slopes alike: with
                            // limit 1.0, slopes of 1.2 and -1.2 both pass, while 0.8 fails.
                            ergebnis = Math.Abs(Messwert) > limit1;
                            //Prüfung, ob ergebnis wahr ist oder nicht
                            if (ergebnis)
                            {
                                ergebnisList.Add(ergebnis);
                                result = "PASSED";
                            }
                            else
                            {
                                ergebnisList.Add(false);
                                result = "FAILED";
                            }


                            
                            Messwert = Math.Round(Messwert, 2);
                            valu = Messwert.ToString("0.00");
                            Resultstring += saveValue(auswerteartDES, result, limit1,valu, anfang1, ende1, auswertungen, Trennzeichen);
                            break;

                        //Maximum
                        case Auswerteart.MaxVCM:
                            auswerteartDES = Auswerteart.MaxVCM;
                            // Passes only when the highest averaged value in the interval is
                            // strictly above limit1.
                            Messwert = Block.getMax(Block.getAveragePelnorix(file, anfang1, ende1));

                            ergebnis = Messwert > limit1;
                            //Prüfung, ob ergebnis wahr ist oder nicht
                            if (ergebnis)
                            {
                                ergebnisList.Add(ergebnis);
                                result = "PASSED";
                            }
                            else
                            {
                                ergebnisList.Add(false);
                                result = "FAILED";
                            }


                            
                            Messwert = Math.Round(Messwert, 2);
                            valu = Messwert.ToString("0.00");
                            Resultstring += saveValue(auswerteartDES, result, limit1,valu, anfang1, ende1, auswertungen, Trennzeichen);
                            break;

                        //Minimum
                        case Auswerteart.MinVCM:
                            auswerteartDES = Auswerteart.MinVCM;
                            // Passes only when the lowest averaged value in the interval is
                            // strictly below limit1.
                            Messwert = Block.getMin(Block.getAveragePelnorix(file, anfang1, ende1));

                            ergebnis = Messwert < limit1;
                            //Prüfung, ob ergebnis wahr ist oder nicht
                            if (ergebnis)
                            {
                                ergebnisList.Add(ergebnis);
                                result = "PASSED";
                            }
                            else
                            {
                                ergebnisList.Add(false);
                                result = "FAILED";
                            }


                            
                            Messwert = Math.Round(Messwert, 2);
                            valu = Messwert.ToString("0.00");
                            Resultstring += saveValue(auswerteartDES, result, limit1,valu, anfang1, ende1, auswertungen, Trennzeichen);
                            break;





                        #region Lid

                        // LID
                        //Genauigkeit(Trennt Ergebnisse richtig auf)
                        case Auswerteart.AccuracyLID:
                            // The LID cases repeat the block cases using LidAnalyzer methods;
                            // accuracy again reads a second limit as the upper bound.
                            limit2 = analyse.LimitList[1];
                            auswerteartDES = Auswerteart.AccuracyLID;

                            //First calculate average of measurement over an interval, then calculate the average of all averages
                            Messwert = Lid.calculateAverageAllSensorsMeasurementAllIntervals(Lid.getAverageLid(file, anfang1, ende1));

                            // Strict bounds here, unlike the inclusive block accuracy check: a
                            // value equal to either limit fails.
                            ergebnis = ((Messwert > limit1) && (Messwert < limit2));
                            //Prüfung, ob ergebnis wahr ist oder nicht
                            if (ergebnis)
                            {
                                ergebnisList.Add(ergebnis);
                                result = "PASSED";
                            }
                            else
                            {
                                ergebnisList.Add(false);
                                result = "FAILED";
                            }




                            Messwert = Math.Round(Messwert, 2);
                            valu = Messwert.ToString("0.00");

                            Resultstring += saveValueAccuracy(auswerteartDES, result, limit1, limit2, valu, anfang1, ende1, auswertungen, Trennzeichen);

                            break;

                        //Einheitlichkeit
                        case Auswerteart.UniformityLID:
                            auswerteartDES = Auswerteart.UniformityLID;
                            // Lid uniformity is taken from the max-to-min difference over the
                            // interval and passes at or below limit1.
                            Messwert = Lid.getUniformity(Lid.getDifferenceMaxToMin(file, anfang1, ende1));

                            ergebnis = (Messwert <= limit1);
                            //Prüfung, ob ergebnis wahr ist oder nicht
                            if (ergebnis)
                            {
                                ergebnisList.Add(ergebnis);
                                result = "PASSED";
                            }
                            else
                            {
                                ergebnisList.Add(false);
                                result = "FAILED";
                            }


                            
                            Messwert = Math.Round(Messwert, 2);
                            valu = Messwert.ToString("0.00");
                            Resultstring += saveValue(auswerteartDES, result, limit1, valu, anfang1, ende1, auswertungen, Trennzeichen);

                            break;

                        //Präzision
                        case Auswerteart.PrecisionLID:
                            auswerteartDES = Auswerteart.PrecisionLID;
                            // Cleared for the same reason as in the block Precision case; both
                            // cases share these field lists.
                            startTimeList.Clear();
                            endTimeList.Clear();

                            foreach (Intervall intervalle in analyse.IntervalList)
                            {
                                Start = XmlConvert.ToTimeSpan(intervalle.StartZeit);
                                Ende = XmlConvert.ToTimeSpan(intervalle.StopZeit);
                                anfang = Start.ToString();
                                ende = Ende.ToString();
                                startTimeList.Add(anfang);
                                endTimeList.Add(ende);
                            }


                            loggerMeanList.Clear();


                            // Per-interval means as in the block Precision case, built from the
                            // lid averages.
                            for (int u = 0; u <= analyse.IntervalList.Count - 1; u++)
                            {
                                intervalMean = Lid.calculateAverageAllSensorsMeasurementAllIntervals(Lid.getAverageLid(file, startTimeList[u], endTimeList[u]));
                                loggerMeanList.Add(intervalMean);
                            }


                            // Same pass rule as the block precision: strictly below limit1.
                            Messwert = Lid.getPrecision(loggerMeanList);
                            ergebnis = (Messwert < limit1);
                            //Prüfung, ob ergebnis wahr ist oder nicht
                            if (ergebnis)
                            {
                                ergebnisList.Add(ergebnis);
                                result = "PASSED";
                            }
                            else
                            {
                                ergebnisList.Add(false);
                                result = "FAILED";
                            }


                            
                            Messwert = Math.Round(Messwert, 2);
                            valu = Messwert.ToString("0.00");
                            Resultstring += saveValuePrecision(auswerteartDES, result, limit1, valu, startTimeList, endTimeList, auswertungen, Trennzeichen);
                            break;

                        #endregion

                    }
                }
                //Endergebnis Eintrag Final Result
                Resultstring = setFinalResult(ergebnisList,DataloggerCalibrationDateTime,PeriodOfCalibrationValidity) + Resultstring;
                //Logistikdaten Eintrag Logistic Data
                Resultstring = setLogisticData(CertificateLogisticData) + Resultstring;
                // The file contains the logistic data first, then the final result, then one row
                // per analysis. The entry list instead ends with the analyses, then the final
                // result, then the logistic data. Write failures are only reported in a message
                // box, so the entries are returned even when no file was written.
                WriteResultFile(ResultDateiNamePfad, Resultstring);

                

                return auswertungen;
            }
            else throw new FileOpenException("Das Dateiformat wird nicht unterstützt.");
        }

        #region Einlesen von Ergebnislisten

        /// <summary>
        /// Prüft die Liste ob alle Ergebnisse "wahr",damit das Endergebnis(Bestanden, Durchgefallen) anhand dieser Prüfung vorgeschlagen werden kann.
        /// </summary>
        public string setFinalResult(List<bool> ergebnisList,DateTime DataloggerCalibrationDateTime,ushort PeriodOfCalibrationValidity)
        {
            // Starts as passed and turns false at any false flag. An empty list, such as when no
            // analysis matched a case, therefore counts as passed.
            bool isItPassed = true;

            foreach (bool i in ergebnisList)
            {
                if (i == false)
                {
                    isItPassed = false;
                }
            }

            string result;

            if (isItPassed)
            {
                // Calibration age in whole days, rounded half up by adding 0.5 before truncation.
                // With a validity of 365, an age of 365.6 days becomes 366 and gives the expired
                // result, while 365.4 becomes 365 and passes. The age is checked only when all
                // analyses passed, so a failed run reports plain FAILED.
                if ((int)((DateTime.Now - DataloggerCalibrationDateTime).TotalDays + 0.5) > PeriodOfCalibrationValidity)
                    result = "FAILED - ATTENTION: CALIBRATION OF ODTC Verification Tool EXPIRED!";
                else
                    result = "PASSED";
            }
            else
            {
                result = "FAILED";
            }


            // Adds the final result to the field list, which is the same list getData hands to the
            // save methods; the returned text is framed by blank lines for the file.
            saveEndResult(result, auswertungen);
            return "\r\nEndergebnis: " + result + "\r\n\r\n";
        }
        

        /// <summary>
        /// Fügt die Parameter-Werte der XFDF-Liste hinzu und gibt sie als CSV-Zeile zurück.
        /// </summary>
        public string saveValueAccuracy(Auswerteart a, string r, double l1, double l2, string v, string sz, string ez, List<AuswertungXFDF> auswertungen, char Trennzeichen)
        {
            //XFDF
            if (!auswertungen.Any())
            {
                // The first group is numbered 1. Its letters name type, result, lower limit, upper
                // limit, value, start and stop; F is not used.
                auswertungen.Add(new AuswertungXFDF("1A", uTF8Writer.writeUTF8(a.ToString())));
                auswertungen.Add(new AuswertungXFDF("1B", uTF8Writer.writeUTF8(r)));
                auswertungen.Add(new AuswertungXFDF("1C", uTF8Writer.writeUTF8(l1.ToString())));
                auswertungen.Add(new AuswertungXFDF("1D", uTF8Writer.writeUTF8(l2.ToString())));
                auswertungen.Add(new AuswertungXFDF("1E", uTF8Writer.writeUTF8(v)));
                auswertungen.Add(new AuswertungXFDF("1G", uTF8Writer.writeUTF8(sz)));
                auswertungen.Add(new AuswertungXFDF("1H", uTF8Writer.writeUTF8(ez)));

            }
            else
            {
                // The group number is the last entry's name without its final character: after
                // "1H" it is 1, so this group becomes "2A" to "2H", and after "12J" it becomes 13.
                // This depends on every earlier name being a number followed by one letter, as the
                // save methods produce.
                string zuletzt = auswertungen.Last().Name;
                int lastNumber = Convert.ToInt32(zuletzt.Substring(0, zuletzt.Length - 1));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "A", uTF8Writer.writeUTF8(a.ToString())));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "B", uTF8Writer.writeUTF8(r)));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "C", uTF8Writer.writeUTF8(l1.ToString())));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "D", uTF8Writer.writeUTF8(l2.ToString())));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "E", uTF8Writer.writeUTF8(v)));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "G", uTF8Writer.writeUTF8(sz)));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "H", uTF8Writer.writeUTF8(ez)));
            }

            // Each field, including the last, is followed by the separator, and the row ends with
            // CRLF. With ';' a row reads AccuracyVCM;PASSED;94.5;95.5;95.02;00:10:00;00:20:00;
            // with decimal marks per the current culture.
            string resultstring = "";
                //CSV
                resultstring += uTF8Writer.writeUTF8(a.ToString() + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(r + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(l1.ToString() + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(l2.ToString() + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(v + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(sz + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(ez + Trennzeichen.ToString());
            resultstring += "\r\n";

            return resultstring;
        }

        /// <summary>
        /// Same numbering and row layout as saveValueAccuracy, but with a single limit, so the D
        /// field is absent from both the entries and the CSV row.
        /// </summary>
        public string saveValue(Auswerteart a, string r, double l, string v, string sz, string ez, List<AuswertungXFDF> auswertungen, char Trennzeichen)
        {
            //XFDF
            if (!auswertungen.Any())
            {
                auswertungen.Add(new AuswertungXFDF("1A", uTF8Writer.writeUTF8(a.ToString())));
                auswertungen.Add(new AuswertungXFDF("1B", uTF8Writer.writeUTF8(r)));
                auswertungen.Add(new AuswertungXFDF("1C", uTF8Writer.writeUTF8(l.ToString())));
                auswertungen.Add(new AuswertungXFDF("1E", uTF8Writer.writeUTF8(v)));
                auswertungen.Add(new AuswertungXFDF("1G", uTF8Writer.writeUTF8(sz)));
                auswertungen.Add(new AuswertungXFDF("1H", uTF8Writer.writeUTF8(ez)));
            }
            else
            {
                string zuletzt = auswertungen.Last().Name;
                int lastNumber = Convert.ToInt32(zuletzt.Substring(0,zuletzt.Length-1));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber+1) + "A", uTF8Writer.writeUTF8(a.ToString())));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber+1) + "B", uTF8Writer.writeUTF8(r)));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "C", uTF8Writer.writeUTF8(l.ToString())));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "E", uTF8Writer.writeUTF8(v)));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "G", uTF8Writer.writeUTF8(sz)));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "H", uTF8Writer.writeUTF8(ez)));
            }

            

            string resultstring = "";
                //CSV
                resultstring += uTF8Writer.writeUTF8(a.ToString() + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(r + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(l.ToString() + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(v + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(sz + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(ez + Trennzeichen.ToString());

            resultstring += "\r\n";


            return resultstring;
        }

        /// <summary>
        /// Same scheme as saveValue, but the start and stop fields repeat for every interval. ez
        /// must have at least as many elements as sz, because ez is read at each index of sz.
        /// </summary>
        public string saveValuePrecision(Auswerteart a, string r, double l, string v, List<string> sz, List<string> ez, List<AuswertungXFDF> auswertungen, char Trennzeichen)
        {
            Char firstChar = 'F';

            int index = 1;
            int index1 = 2;

            //XFDF
            if (!auswertungen.Any())
            {
                auswertungen.Add(new AuswertungXFDF("1A", uTF8Writer.writeUTF8(a.ToString())));
                auswertungen.Add(new AuswertungXFDF("1B", uTF8Writer.writeUTF8(r)));
                auswertungen.Add(new AuswertungXFDF("1C", uTF8Writer.writeUTF8(l.ToString())));
                auswertungen.Add(new AuswertungXFDF("1E", uTF8Writer.writeUTF8(v)));

                for(int i = 0; i < sz.Count; i++)
                {
                    auswertungen.Add(new AuswertungXFDF("1" + Convert.ToChar((firstChar + index)).ToString(), uTF8Writer.writeUTF8(sz[i])));
                    auswertungen.Add(new AuswertungXFDF("1" + Convert.ToChar((firstChar + index1)).ToString(), uTF8Writer.writeUTF8(ez[i])));
                    index = index + 2;
                    index1 = index1 + 2;
                }
            }
            else
            {
                // Same group-number rule as in saveValue; a trailing interval letter from an
                // earlier precision group, e.g. "1J", is stripped the same way.
                string zuletzt = auswertungen.Last().Name;
                int lastNumber = Convert.ToInt32(zuletzt.Substring(0, zuletzt.Length - 1));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "A", uTF8Writer.writeUTF8(a.ToString())));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "B", uTF8Writer.writeUTF8(r)));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "C", uTF8Writer.writeUTF8(l.ToString())));
                auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + "E", uTF8Writer.writeUTF8(v)));



                for (int i = 0; i < sz.Count; i++)
                {
                    auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + Convert.ToChar((firstChar + index)).ToString(), uTF8Writer.writeUTF8(sz[i])));
                    auswertungen.Add(new AuswertungXFDF(Convert.ToString(lastNumber + 1) + Convert.ToChar((firstChar + index1)).ToString(), uTF8Writer.writeUTF8(ez[i])));
                    index = index + 2;
                    index1 = index1 + 2;
                }
            }


            string resultstring = "";

                //CSV
                resultstring += uTF8Writer.writeUTF8(a.ToString() + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(r + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(l.ToString() + Trennzeichen.ToString());
                resultstring += uTF8Writer.writeUTF8(v + Trennzeichen.ToString());
                // The row repeats start and stop for each interval; two intervals end the row with
                // 00:00:00;00:10:00;00:20:00;00:30:00;
                for (int i = 0; i < sz.Count; i++)
                {
                    resultstring += uTF8Writer.writeUTF8(sz[i] + Trennzeichen.ToString());
                    resultstring += uTF8Writer.writeUTF8(ez[i] + Trennzeichen.ToString());
                }

                   
            resultstring += "\r\n";
            return resultstring;
        }


        /// <summary>
        /// Fügt das Endergebnis ("PASSED" oder "FAILED") der XFDF-Liste hinzu.
        /// </summary>
        public void saveEndResult(string r, List<AuswertungXFDF> auswertungen)
        {
            // Stored under a fixed name rather than a numbered one. getData calls it only after
            // all analysis groups have been added.
            auswertungen.Add(new AuswertungXFDF("Endergebnis", uTF8Writer.writeUTF8(r)));
        }


        /// <summary>
        /// Trägt die Logistikdaten ein.
        /// </summary>
        private string setLogisticData(LogisticData ldata)
        {
            // Appends to the field list rather than a parameter. getData calls this after
            // setFinalResult, so these entries follow the final-result entry.
            auswertungen.Add(new AuswertungXFDF("General information", uTF8Writer.writeUTF8(ldata.GeneralInformation)));
            // Serial number and firmware version share one entry in the form "SN (FW version)",
            // while the text block below gives them separate lines.
            auswertungen.Add(new AuswertungXFDF("ODTC Verification Tool SN", uTF8Writer.writeUTF8(ldata.ODTCVerificationToolSN + " (FW " + ldata.ODTCVerificationToolFWVersion + ")")));
            auswertungen.Add(new AuswertungXFDF("Software Version", uTF8Writer.writeUTF8(ldata.SoftwareVersion)));
            auswertungen.Add(new AuswertungXFDF("Calibration date", uTF8Writer.writeUTF8(ldata.CalibrationDate)));
            auswertungen.Add(new AuswertungXFDF("Calibration due date", uTF8Writer.writeUTF8(ldata.CalibrationDueDate)));
            auswertungen.Add(new AuswertungXFDF("Analysis Rules Version", uTF8Writer.writeUTF8(ldata.AnalysisRulesVersion)));
            auswertungen.Add(new AuswertungXFDF("Instrument type", uTF8Writer.writeUTF8(ldata.InstrumentType)));
            auswertungen.Add(new AuswertungXFDF("Power Control Unit serial number", uTF8Writer.writeUTF8(ldata.PowerControlUnitSerialNumber)));
            auswertungen.Add(new AuswertungXFDF("ODTC serial number", uTF8Writer.writeUTF8(ldata.ODTCSerialNumber)));
            auswertungen.Add(new AuswertungXFDF("Part number", uTF8Writer.writeUTF8(ldata.PartNumber)));
            auswertungen.Add(new AuswertungXFDF("Firmware Version ODTC", uTF8Writer.writeUTF8(ldata.FirmwareVersionODTC)));
            auswertungen.Add(new AuswertungXFDF("Firmware Version SILA", uTF8Writer.writeUTF8(ldata.FirmwareVersionSILA)));
            auswertungen.Add(new AuswertungXFDF("Raw date filename", uTF8Writer.writeUTF8(ldata.RawDateFilename)));
            auswertungen.Add(new AuswertungXFDF("Date of measurement", uTF8Writer.writeUTF8(ldata.DateOfMeasurement)));



            // Text block with one "label: value" line per field, ending in CRLF, and including
            // Methodname.
            return "General information: " + uTF8Writer.writeUTF8(ldata.GeneralInformation) + "\r\n" +
            "ODTC Verification Tool SN: " + uTF8Writer.writeUTF8(ldata.ODTCVerificationToolSN) + "\r\n" +
            "ODTC Verification Tool FW: " + uTF8Writer.writeUTF8(ldata.ODTCVerificationToolFWVersion) + "\r\n" +
            "Software Version: " + uTF8Writer.writeUTF8(ldata.SoftwareVersion) + "\r\n" +
            "Calibration date: " + uTF8Writer.writeUTF8(ldata.CalibrationDate) + "\r\n" +
            "Calibration due date: " + uTF8Writer.writeUTF8(ldata.CalibrationDueDate) + "\r\n" +
            "Analysis Rules Version: " + uTF8Writer.writeUTF8(ldata.AnalysisRulesVersion) + "\r\n" +
            "Instrument type: " + uTF8Writer.writeUTF8(ldata.InstrumentType) + "\r\n" +
            "Power Control Unit serial number: " + uTF8Writer.writeUTF8(ldata.PowerControlUnitSerialNumber) + "\r\n" +
            "ODTC serial number: " + uTF8Writer.writeUTF8(ldata.ODTCSerialNumber) + "\r\n" +
            "Part number: " + uTF8Writer.writeUTF8(ldata.PartNumber) + "\r\n" +
            "Firmware Version ODTC: " + uTF8Writer.writeUTF8(ldata.FirmwareVersionODTC) + "\r\n" +
            "Firmware Version SILA: " + uTF8Writer.writeUTF8(ldata.FirmwareVersionSILA) + "\r\n" +
            "Raw date filename: " + uTF8Writer.writeUTF8(ldata.RawDateFilename) + "\r\n" +
            "Date of measurement: " + uTF8Writer.writeUTF8(ldata.DateOfMeasurement) + "\r\n" +
            "Methodname: " + uTF8Writer.writeUTF8(ldata.Methodname) + "\r\n";
        }

        #endregion


        #region Result-File creation
        /// <summary>
        /// StreamWriter creates or overwrites the file at the given path. Exceptions never reach
        /// the caller: each stage catches any exception, shows an error box and stops, so the
        /// caller cannot tell whether the file was written.
        /// </summary>
        private void WriteResultFile(string ResultDateiNamePfad,string Resultstring)
        {
            TextWriter resultWriter;
            try
            {
                resultWriter = new StreamWriter(ResultDateiNamePfad);
            }
            catch (Exception)
            {
                MessageBox.Show("Error In Opening The Result-File! File Might Already Be Open By Another Program.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            try
            {
                resultWriter.Write(Resultstring);
            }
            catch (Exception)
            {
                MessageBox.Show("An Error Occured While Writing Into The Result-File! File Might Be Open By Another Program.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            try
            {
                // Close flushes any text still buffered by the writer into the file.
                resultWriter.Close();
            }
            catch (Exception)
            {
                MessageBox.Show("An Error Occured While Trying To Close The Result-File!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        #endregion
    }
}
