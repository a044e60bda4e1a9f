using System.Xml.Serialization;

namespace SeltaNia.Response.DataEvent
{

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class commonPropertyListWithNameType
    {

        private object[] itemsField;

        private ItemsChoiceType[] itemsElementNameField;

        private string nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AbsorptionBandwidth", typeof(commonPropertyListWithNameTypeAbsorptionBandwidth))]
        [System.Xml.Serialization.XmlElementAttribute("AbsorptionPolarization", typeof(commonPropertyListWithNameTypePolarization))]
        [System.Xml.Serialization.XmlElementAttribute("AbsorptionWavelength", typeof(commonPropertyListWithNameTypeAbsorptionWavelength))]
        [System.Xml.Serialization.XmlElementAttribute("AmbientPressure", typeof(commonPropertyListWithNameTypeAmbientPressure))]
        [System.Xml.Serialization.XmlElementAttribute("AmbientTemperature", typeof(commonPropertyListWithNameTypeAmbientTemperature))]
        [System.Xml.Serialization.XmlElementAttribute("AnalysisDescription", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("AnalysisMode", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("AnalysisParameters", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("AnalysisProtocol", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("AngleMaximum", typeof(commonPropertyListWithNameTypeAngleMaximum))]
        [System.Xml.Serialization.XmlElementAttribute("AngleMinimum", typeof(commonPropertyListWithNameTypeAngleMinimum))]
        [System.Xml.Serialization.XmlElementAttribute("AssayDescription", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("AssayName", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("AttenuationLevel", typeof(commonPropertyListWithNameTypeAttenuationLevel))]
        [System.Xml.Serialization.XmlElementAttribute("AttenuatorMode", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("AutofluorescenceCorrection", typeof(commonPropertyListWithNameTypeAutofluorescenceCorrection))]
        [System.Xml.Serialization.XmlElementAttribute("BackgroundCorrection", typeof(commonPropertyListWithNameTypeBackgroundCorrection))]
        [System.Xml.Serialization.XmlElementAttribute("Bandwidth", typeof(commonPropertyListWithNameTypeBandwidth))]
        [System.Xml.Serialization.XmlElementAttribute("BeamSplitterDescription", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("BeamSplitterType", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CO2Concentration", typeof(commonPropertyListWithNameTypeCO2Concentration))]
        [System.Xml.Serialization.XmlElementAttribute("CalibrationFileUri", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CalibrationMethod", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CalibrationTime", typeof(commonPropertyListWithNameTypeCalibrationTime))]
        [System.Xml.Serialization.XmlElementAttribute("ChannelNumber", typeof(commonPropertyListWithNameTypeChannelNumber))]
        [System.Xml.Serialization.XmlElementAttribute("ChemicalShiftMaximum", typeof(commonPropertyListWithNameTypeChemicalShiftMaximum))]
        [System.Xml.Serialization.XmlElementAttribute("ChemicalShiftMinimum", typeof(commonPropertyListWithNameTypeChemicalShiftMinimum))]
        [System.Xml.Serialization.XmlElementAttribute("Comment", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("ComputerName", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Concentration", typeof(commonPropertyListWithNameTypeConcentration))]
        [System.Xml.Serialization.XmlElementAttribute("CreatedBy", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CreationDate", typeof(commonPropertyListWithNameTypeCreationDate))]
        [System.Xml.Serialization.XmlElementAttribute("DataBaseID", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("DataNormalized", typeof(commonPropertyListWithNameTypeDataNormalized))]
        [System.Xml.Serialization.XmlElementAttribute("Delay", typeof(commonPropertyListWithNameTypeDelay))]
        [System.Xml.Serialization.XmlElementAttribute("Description", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("DetectionMode", typeof(commonPropertyListWithNameTypeDetectionMode))]
        [System.Xml.Serialization.XmlElementAttribute("DetectorGain", typeof(commonPropertyListWithNameTypeDetectorGain))]
        [System.Xml.Serialization.XmlElementAttribute("DetectorSensitivity", typeof(commonPropertyListWithNameTypeDetectorSensitivity))]
        [System.Xml.Serialization.XmlElementAttribute("DetectorType", typeof(commonPropertyListWithNameTypeDetectorType))]
        [System.Xml.Serialization.XmlElementAttribute("DetectorVoltage", typeof(commonPropertyListWithNameTypeDetectorVoltage))]
        [System.Xml.Serialization.XmlElementAttribute("DeviceFirmwareVersion", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("DeviceManufacturer", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("DeviceName", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("DeviceSerialNumber", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Duration", typeof(commonPropertyListWithNameTypeDuration))]
        [System.Xml.Serialization.XmlElementAttribute("EmissionBandwidth", typeof(commonPropertyListWithNameTypeEmissionBandwidth))]
        [System.Xml.Serialization.XmlElementAttribute("EmissionPolarization", typeof(commonPropertyListWithNameTypePolarization))]
        [System.Xml.Serialization.XmlElementAttribute("EmissionWavelength", typeof(commonPropertyListWithNameTypeEmissionWavelength))]
        [System.Xml.Serialization.XmlElementAttribute("ExcitationBandwidth", typeof(commonPropertyListWithNameTypeExcitationBandwidth))]
        [System.Xml.Serialization.XmlElementAttribute("ExcitationPolarization", typeof(commonPropertyListWithNameTypePolarization))]
        [System.Xml.Serialization.XmlElementAttribute("ExcitationWavelength", typeof(commonPropertyListWithNameTypeExcitationWavelength))]
        [System.Xml.Serialization.XmlElementAttribute("ExposureTime", typeof(commonPropertyListWithNameTypeExposureTime))]
        [System.Xml.Serialization.XmlElementAttribute("FileUri", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("FilterBandwidth", typeof(commonPropertyListWithNameTypeFilterBandwidth))]
        [System.Xml.Serialization.XmlElementAttribute("FilterCenterWavelength", typeof(commonPropertyListWithNameTypeFilterCenterWavelength))]
        [System.Xml.Serialization.XmlElementAttribute("FilterDescription", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("FilterFunction", typeof(commonPropertyListWithNameTypeFilterFunction))]
        [System.Xml.Serialization.XmlElementAttribute("FilterType", typeof(commonPropertyListWithNameTypeFilterType))]
        [System.Xml.Serialization.XmlElementAttribute("FirmwareVersion", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("FocusPosition", typeof(commonPropertyListWithNameTypeFocusPosition))]
        [System.Xml.Serialization.XmlElementAttribute("Gain", typeof(commonPropertyListWithNameTypeGain))]
        [System.Xml.Serialization.XmlElementAttribute("GateTime", typeof(commonPropertyListWithNameTypeGateTime))]
        [System.Xml.Serialization.XmlElementAttribute("Humidity", typeof(commonPropertyListWithNameTypeHumidity))]
        [System.Xml.Serialization.XmlElementAttribute("ID", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("InstrumentDescription", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("IntegrationTime", typeof(commonPropertyListWithNameTypeIntegrationTime))]
        [System.Xml.Serialization.XmlElementAttribute("LabwareDescription", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("LabwareId", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("LabwareType", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("LastEditedBy", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("LastEditionDate", typeof(commonPropertyListWithNameTypeLastEditionDate))]
        [System.Xml.Serialization.XmlElementAttribute("Length", typeof(commonPropertyListWithNameTypeLength))]
        [System.Xml.Serialization.XmlElementAttribute("LightIntensity", typeof(commonPropertyListWithNameTypeLightIntensity))]
        [System.Xml.Serialization.XmlElementAttribute("LightSource", typeof(commonPropertyListWithNameTypeLightSource))]
        [System.Xml.Serialization.XmlElementAttribute("Manufacturer", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MassMinimum", typeof(commonPropertyListWithNameTypeMassMinimum))]
        [System.Xml.Serialization.XmlElementAttribute("MaximumCounts", typeof(commonPropertyListWithNameTypeMaximumCounts))]
        [System.Xml.Serialization.XmlElementAttribute("MeasuredTemperature", typeof(commonPropertyListWithNameTypeMeasuredTemperature))]
        [System.Xml.Serialization.XmlElementAttribute("MeasurementArea", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MeasurementCycles", typeof(commonPropertyListWithNameTypeMeasurementCycles))]
        [System.Xml.Serialization.XmlElementAttribute("MeasurementInterval", typeof(commonPropertyListWithNameTypeMeasurementInterval))]
        [System.Xml.Serialization.XmlElementAttribute("MeasurementTime", typeof(commonPropertyListWithNameTypeMeasurementTime))]
        [System.Xml.Serialization.XmlElementAttribute("MethodCreatedBy", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MethodCreationDate", typeof(commonPropertyListWithNameTypeMethodCreationDate))]
        [System.Xml.Serialization.XmlElementAttribute("MethodDescription", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MethodDuration", typeof(commonPropertyListWithNameTypeMethodDuration))]
        [System.Xml.Serialization.XmlElementAttribute("MethodFileUri", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MethodID", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MethodLastEditedBy", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MethodLastEditionDate", typeof(commonPropertyListWithNameTypeMethodLastEditionDate))]
        [System.Xml.Serialization.XmlElementAttribute("MethodName", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MethodStartTime", typeof(commonPropertyListWithNameTypeMethodStartTime))]
        [System.Xml.Serialization.XmlElementAttribute("MethodVersion", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("MinimumCounts", typeof(commonPropertyListWithNameTypeMinimumCounts))]
        [System.Xml.Serialization.XmlElementAttribute("Mode", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Name", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Notes", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("NumberOfLightPulses", typeof(commonPropertyListWithNameTypeNumberOfLightPulses))]
        [System.Xml.Serialization.XmlElementAttribute("NumberOfMeasurements", typeof(commonPropertyListWithNameTypeNumberOfMeasurements))]
        [System.Xml.Serialization.XmlElementAttribute("OperatingSystem", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("OperatorID", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("OperatorName", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Parameters", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Partition", typeof(commonPropertyListWithNameTypePartition))]
        [System.Xml.Serialization.XmlElementAttribute("Polarization", typeof(commonPropertyListWithNameTypePolarization))]
        [System.Xml.Serialization.XmlElementAttribute("Protocol", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("PulsePower", typeof(commonPropertyListWithNameTypePulsePower))]
        [System.Xml.Serialization.XmlElementAttribute("PulseWidth", typeof(commonPropertyListWithNameTypePulseWidth))]
        [System.Xml.Serialization.XmlElementAttribute("Reference", typeof(commonPropertyListWithNameTypeReference))]
        [System.Xml.Serialization.XmlElementAttribute("Repeats", typeof(commonPropertyListWithNameTypeRepeats))]
        [System.Xml.Serialization.XmlElementAttribute("Resolution", typeof(commonPropertyListWithNameTypeResolution))]
        [System.Xml.Serialization.XmlElementAttribute("ResultFileUri", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("SampleConcentration", typeof(commonPropertyListWithNameTypeSampleConcentration))]
        [System.Xml.Serialization.XmlElementAttribute("SampleDescription", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("SampleName", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("SampleType", typeof(commonPropertyListWithNameTypeSampleType))]
        [System.Xml.Serialization.XmlElementAttribute("Sensitivity", typeof(commonPropertyListWithNameTypeSensitivity))]
        [System.Xml.Serialization.XmlElementAttribute("SerialNumber", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("SiLALabwareDatabaseId", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("StartTime", typeof(commonPropertyListWithNameTypeStartTime))]
        [System.Xml.Serialization.XmlElementAttribute("TRFDelay", typeof(commonPropertyListWithNameTypeTRFDelay))]
        [System.Xml.Serialization.XmlElementAttribute("TRFGateTime", typeof(commonPropertyListWithNameTypeTRFGateTime))]
        [System.Xml.Serialization.XmlElementAttribute("Temperature", typeof(commonPropertyListWithNameTypeTemperature))]
        [System.Xml.Serialization.XmlElementAttribute("TemperatureSetPoint", typeof(commonPropertyListWithNameTypeTemperatureSetPoint))]
        [System.Xml.Serialization.XmlElementAttribute("Type", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Unit", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Version", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Voltage", typeof(commonPropertyListWithNameTypeVoltage))]
        [System.Xml.Serialization.XmlElementAttribute("Volume", typeof(commonPropertyListWithNameTypeVolume))]
        [System.Xml.Serialization.XmlElementAttribute("Wavelength", typeof(commonPropertyListWithNameTypeWavelength))]
        [System.Xml.Serialization.XmlElementAttribute("WavelengthMaximum", typeof(commonPropertyListWithNameTypeWavelengthMaximum))]
        [System.Xml.Serialization.XmlElementAttribute("WavelengthMinimum", typeof(commonPropertyListWithNameTypeWavelengthMinimum))]
        [System.Xml.Serialization.XmlElementAttribute("Wavenumber", typeof(commonPropertyListWithNameTypeWavenumber))]
        [System.Xml.Serialization.XmlElementAttribute("WavenumberMaximum", typeof(commonPropertyListWithNameTypeWavenumberMaximum))]
        [System.Xml.Serialization.XmlElementAttribute("WavenumberMinimum", typeof(commonPropertyListWithNameTypeWavenumberMinimum))]
        [System.Xml.Serialization.XmlElementAttribute("Weight", typeof(commonPropertyListWithNameTypeWeight))]
        [System.Xml.Serialization.XmlElementAttribute("WellName", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("WellNumber", typeof(commonPropertyListWithNameTypeWellNumber))]
        [System.Xml.Serialization.XmlElementAttribute("XPosition", typeof(commonPropertyListWithNameTypeXPosition))]
        [System.Xml.Serialization.XmlElementAttribute("YPosition", typeof(commonPropertyListWithNameTypeYPosition))]
        [System.Xml.Serialization.XmlElementAttribute("ZPosition", typeof(commonPropertyListWithNameTypeZPosition))]
        [System.Xml.Serialization.XmlElementAttribute("complexProperty", typeof(commonPropertyListWithNameType))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items
        {
            get
            {
                return itemsField;
            }
            set
            {
                itemsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName
        {
            get
            {
                return itemsElementNameField;
            }
            set
            {
                itemsElementNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
            }
        }
    }
}
