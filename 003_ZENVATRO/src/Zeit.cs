/*
 * Holds a start and end time as strings, serialized as Startzeit and Endzeit elements; the empty
 * constructor lets XmlSerializer create it.
 */
using System.Xml;
using System.Xml.Serialization;

namespace ZENVATRO
{
    public class Zeit
    {
        [XmlElement(ElementName = "Startzeit")]
        public string StartZeit;

        [XmlElement(ElementName = "Endzeit")]
        public string EndZeit { get; set; }

        public Zeit(){
        }

        public Zeit(string startZeit, string endzeit)
        {
            this.StartZeit = startZeit;
            this.EndZeit = endzeit;
        }
    }
}
