/*
 * Defines the object model that XmlSerializer maps onto analysis rule files. The root is an
 * Analysesroot element with a Version string and repeated Analysis elements. Each Analysis holds
 * an Analysistype, then repeated Limit numbers, then repeated Interval elements, in that order.
 * Intervals keep start and stop as TimeSpan fields and reach XML only through duration-string
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ZENVATRO
{
	[XmlRoot(ElementName = "Analysesroot")]
	public class MyXMLData
	{
		[XmlElement(ElementName = "Version")]
        public string VersionStr{get;set;}
		[XmlElement(ElementName = "Analysis")]
		public List<Auswertung> AnalysisList { get; set; }

    }

	public class Auswertung
	{
		[XmlElement(ElementName = "Analysistype", Order = 1)]
		public Auswerteart AuswerteArt {get;set;}
	
		[XmlElement(ElementName = "Limit", IsNullable = false, Order = 3)]
		public List<double> LimitList { get; set; }

		[XmlElement(ElementName = "Interval", IsNullable = false, Order = 4)]
		public List<Intervall> IntervalList { get; set; }
	}
    
	public class Intervall
	{
		[XmlElement(ElementName = "Starttime")]
		public string StartZeit
		{
			// Writes an ISO 8601 duration that XmlConvert can parse again; hours are total hours,
			// so 90 minutes gives "PT1H30M0.000S", and 5 ms ".005S".
			get { return string.Format("PT{0}H{1}M{2}.{3:000}S", (int)startZeit.TotalHours, startZeit.Minutes, startZeit.Seconds, startZeit.Milliseconds); }
			// XmlConvert.ToTimeSpan reads xs:duration text, so "PT1M30S" sets 90 seconds; any
			// other text throws FormatException.
			set { startZeit = XmlConvert.ToTimeSpan(value); }
		}
		
        [XmlIgnore]
		public TimeSpan startZeit;
		
        [XmlElement(ElementName = "Stoptime")]
		public string StopZeit
		{
			get { return string.Format("PT{0}H{1}M{2}.{3:000}S", (int)stopZeit.TotalHours, stopZeit.Minutes, stopZeit.Seconds, stopZeit.Milliseconds); }
			set { stopZeit = XmlConvert.ToTimeSpan(value); }
		}
        
		[XmlIgnore]
		public TimeSpan stopZeit;	
	}
}
