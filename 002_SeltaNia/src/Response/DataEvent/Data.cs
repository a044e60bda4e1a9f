using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

#pragma warning disable 1591
#pragma warning disable 1587

[assembly: System.Diagnostics.CodeAnalysis.SuppressMessage("xsdclassgen",
 "1.6.1.0+369:containerData",
 Scope = "type", Target = "SeltaNia.Response.DataEvent.containerDataType")]
[assembly: System.Diagnostics.CodeAnalysis.SuppressMessage("xsdclassgen",
 "1.6.1.0+369:allSpecificPropertyList",
 Scope = "type", Target = "SeltaNia.Response.DataEvent.specificPropertyListType")]
[assembly: System.Diagnostics.CodeAnalysis.SuppressMessage("xsdclassgen",
 "1.6.1.0+369:allMethodPropertyList",
 Scope = "type", Target = "SeltaNia.Response.DataEvent.methodPropertyListType")]

namespace SeltaNia.Response.DataEvent
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("containerData", Namespace = "", IsNullable = false)]
    public class containerDataType
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("experimentStep")]
        public experimentStepType[] experimentStep
        {
            get { return experimentStepField; }
            set { experimentStepField = value; }
        }
        private experimentStepType[] experimentStepField;

        /// <remarks/>
        public labwareInfoType labwareInfo
        {
            get { return labwareInfoField; }
            set { labwareInfoField = value; }
        }
        private labwareInfoType labwareInfoField;

        /// <remarks/>
        public deviceMetadataType deviceMetadata
        {
            get { return deviceMetadataField; }
            set { deviceMetadataField = value; }
        }
        private deviceMetadataType deviceMetadataField;

        /// <remarks/>
        public specificPropertyListType userMetadata
        {
            get { return userMetadataField; }
            set { userMetadataField = value; }
        }
        private specificPropertyListType userMetadataField;

        /// <remarks/>
        public methodPropertyListType methodMetadata
        {
            get { return methodMetadataField; }
            set { methodMetadataField = value; }
        }
        private methodPropertyListType methodMetadataField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version
        {
            get { return versionField; }
            set { versionField = value; }
        }
        private string versionField;

        /// <remarks/>
        public containerDataType()
        {
            this.versionField = "1.0";
        }

        internal static containerDataType Deserialize(string xml)
        {
            if (xml == null) throw new ArgumentNullException(nameof(xml));
            XmlSerializer ser = new XmlSerializer(typeof(containerDataType));
            using (TextReader sr = new StringReader(xml))
            using (XmlReader xr = XmlReader.Create(sr))
                return ser.Deserialize(xr) as containerDataType;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class experimentStepType
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("dataSeries")]
        public dataSeriesType[] dataSeries
        {
            get { return dataSeriesField; }
            set { dataSeriesField = value; }
        }
        private dataSeriesType[] dataSeriesField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name
        {
            get { return nameField; }
            set { nameField = value; }
        }
        private string nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short sequence
        {
            get { return sequenceField; }
            set { sequenceField = value; }
        }
        private short sequenceField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public experimentTypeEnumType type
        {
            get { return typeField; }
            set { typeField = value; }
        }
        private experimentTypeEnumType typeField;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class dataSeriesType
    {
        /// <remarks/>
        public techniquePropertyListType seriesTechnique
        {
            get { return seriesTechniqueField; }
            set { seriesTechniqueField = value; }
        }
        private techniquePropertyListType seriesTechniqueField;

        /// <remarks/>
        public seriesValueSetType seriesValueSet
        {
            get { return seriesValueSetField; }
            set { seriesValueSetField = value; }
        }
        private seriesValueSetType seriesValueSetField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string nameId
        {
            get { return nameIdField; }
            set { nameIdField = value; }
        }
        private string nameIdField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string description
        {
            get { return descriptionField; }
            set { descriptionField = value; }
        }
        private string descriptionField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string unit
        {
            get { return unitField; }
            set { unitField = value; }
        }
        private string unitField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime startDatetime
        {
            get { return startDatetimeField; }
            set { startDatetimeField = value; }
        }
        private System.DateTime startDatetimeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool startDatetimeSpecified
        {
            get { return startDatetimeFieldSpecified; }
            set { startDatetimeFieldSpecified = value; }
        }
        private bool startDatetimeFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime endDatetime
        {
            get { return endDatetimeField; }
            set { endDatetimeField = value; }
        }
        private System.DateTime endDatetimeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool endDatetimeSpecified
        {
            get { return endDatetimeFieldSpecified; }
            set { endDatetimeFieldSpecified = value; }
        }
        private bool endDatetimeFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short repeat
        {
            get { return repeatField; }
            set { repeatField = value; }
        }
        private short repeatField;
    }
}
