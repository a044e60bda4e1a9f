/*
 * Writes and reads the analysis rule XML. Load builds a fixed set of eight analyses with sample
 * limits and two intervals. It serializes them to AnalysisRules.xml in the working directory.
 * getXMLData derives an XML schema from the MyXMLData serializer mapping and deserializes a file
 * while validating it against that schema. IsFileLocked waits until a file can be opened
 * exclusively, showing a message box on each failed try while the file exists.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ZENVATRO
{
    public class XMLReader
    {
        public void Load()
        {
			MyXMLData myXMLData = new MyXMLData();
			
			Auswertung a = new Auswertung(); //AccuracyVCM
			Auswertung b = new Auswertung(); //Uniformity
			Auswertung c = new Auswertung(); //Presicion
			Auswertung d = new Auswertung(); //Slope
			Auswertung e = new Auswertung(); //MaxVCM
			Auswertung f = new Auswertung(); //MinVCM
			Auswertung g = new Auswertung(); //MaxLID
			Auswertung h = new Auswertung(); //AccuracyLID
    
			Intervall interval1 = new Intervall();
			Intervall interval2 = new Intervall();
			
		    interval1.startZeit = new TimeSpan(0, 1, 0);
		    interval1.stopZeit = new TimeSpan(0, 2, 0);
		    // The TimeSpan constructor carries 70 and 80 seconds over into minutes, giving
		    // 00:01:10 and 00:01:20, written as PT0H1M10.000S and PT0H1M20.000S, inside
		    // interval1's one-to-two-minute span.
		    interval2.startZeit = new TimeSpan(0, 0, 70);
		    interval2.stopZeit = new TimeSpan(0, 0, 80);

            List<double> AccVCMList = new List<double>(){54.7, 55.3};
            List<double> UniList = new List<double>(){0.2};
            List<double> PresList = new List<double>(){4.4};
            List<double> SlopeList = new List<double>{2.2};
            List<double> MaxVCMList = new List<double>{104.0};
            List<double> MinVCMList = new List<double>{4.0};
            List<double> MaxLIDList = new List<double>{120.0};
            
            a.AuswerteArt = Auswerteart.AccuracyVCM;
		    a.IntervalList = new List<Intervall>(){interval1};
		    a.LimitList = AccVCMList;
		    
		    b.AuswerteArt = Auswerteart.Uniformity;
		    b.IntervalList = new List<Intervall>(){interval1};
		    b.LimitList = UniList;

		    c.AuswerteArt = Auswerteart.Precision;
		    // c is the only analysis given both intervals; an Intervall object shared by several
		    // lists is written out again under each analysis.
		    c.IntervalList = new List<Intervall>(){interval1, interval2};
		    c.LimitList = PresList;
		    
		    d.AuswerteArt = Auswerteart.Slope;
		    d.IntervalList = new List<Intervall>(){interval1};
		    d.LimitList = SlopeList;
		    
		    e.AuswerteArt = Auswerteart.MaxVCM;
		    e.IntervalList = new List<Intervall>(){interval1};
		    e.LimitList = MaxVCMList;
		    
		    f.AuswerteArt = Auswerteart.MinVCM;
		    f.IntervalList = new List<Intervall>(){interval1};
		    f.LimitList = MinVCMList;
		    
		    g.AuswerteArt = Auswerteart.MaxLID;
		    g.IntervalList = new List<Intervall>(){interval1};
		    g.LimitList = MaxLIDList;
		    
		    h.AuswerteArt = Auswerteart.AccuracyLID;
		    // h reuses the very list object given to a, so both analyses serialize the same two
		    // limits.
		    h.IntervalList = new List<Intervall>(){interval2};
		    h.LimitList = AccVCMList;

			List<Auswertung> auswertungen = new List<Auswertung>(){a, b, c, d, e, f, g, h};
			
            myXMLData.AnalysisList = auswertungen;

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MyXMLData));

            // FileMode.Create replaces any existing AnalysisRules.xml.
            using (FileStream fs = new FileStream("AnalysisRules.xml", FileMode.Create))
            {
                xmlSerializer.Serialize(fs, myXMLData);
            }
        }


        public MyXMLData getXMLData(string AnalysisRulesFileName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MyXMLData));

            XmlSchemas schemaColl = new XmlSchemas();
            XmlSchemaExporter schemaExp = new XmlSchemaExporter(schemaColl);
            XmlReflectionImporter xmlImpt = new XmlReflectionImporter();
            // Reflecting MyXMLData and exporting its mapping yields an XSD built from the same
            // attributes the serializer uses. The file is therefore checked against exactly the
            // element names, order and value types declared there, for example that each Limit
            // parses as a double.
            XmlTypeMapping map = xmlImpt.ImportTypeMapping(typeof(MyXMLData));
            schemaExp.ExportTypeMapping(map);

            FileStream fs = File.Open(AnalysisRulesFileName, FileMode.Open);
        
            // Validate XML inputs
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas = new XmlSchemaSet();
            settings.Schemas.Add(schemaColl[0]);
            settings.ValidationType = ValidationType.Schema;
            XmlReader reader = XmlReader.Create(fs, settings);
        
            // A schema violation makes Deserialize throw; the reader and stream are closed either way.
            MyXMLData XMLDATA;
            try
            {
                XMLDATA = (MyXMLData)xmlSerializer.Deserialize(reader);
            }
            finally
            {
                reader.Close();
                fs.Close();
            }

            return XMLDATA;
        }

		protected void IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None fails with IOException while any other handle is open on the
                // file; a successful open is closed again at once in finally.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);        
            }
         
  			catch (IOException) when (File.Exists(file.FullName))
            {
                MessageBox.Show("File is in use. Please close the file " + file + ".");
                // The check repeats after each message box until the file can be opened; a missing
                // file is no lock and its exception goes to the caller.
                IsFileLocked(file);
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }         	
        }
    }
}
