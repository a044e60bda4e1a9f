using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace SeltaNia.Response
{

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType {

    /// <remarks/>
    AbsorptionBandwidth,

    /// <remarks/>
    AbsorptionPolarization,

    /// <remarks/>
    AbsorptionWavelength,

    /// <remarks/>
    AmbientPressure,

    /// <remarks/>
    AmbientTemperature,

    /// <remarks/>
    AnalysisDescription,

    /// <remarks/>
    AnalysisMode,

    /// <remarks/>
    AnalysisParameters,

    /// <remarks/>
    AnalysisProtocol,

    /// <remarks/>
    AngleMaximum,

    /// <remarks/>
    AngleMinimum,

    /// <remarks/>
    AssayDescription,

    /// <remarks/>
    AssayName,

    /// <remarks/>
    AttenuationLevel,

    /// <remarks/>
    AttenuatorMode,

    /// <remarks/>
    AutofluorescenceCorrection,

    /// <remarks/>
    BackgroundCorrection,

    /// <remarks/>
    Bandwidth,

    /// <remarks/>
    BeamSplitterDescription,

    /// <remarks/>
    BeamSplitterType,

    /// <remarks/>
    CO2Concentration,

    /// <remarks/>
    CalibrationFileUri,

    /// <remarks/>
    CalibrationMethod,

    /// <remarks/>
    CalibrationTime,

    /// <remarks/>
    ChannelNumber,

    /// <remarks/>
    ChemicalShiftMaximum,

    /// <remarks/>
    ChemicalShiftMinimum,

    /// <remarks/>
    Comment,

    /// <remarks/>
    ComputerName,

    /// <remarks/>
    Concentration,

    /// <remarks/>
    CreatedBy,

    /// <remarks/>
    CreationDate,

    /// <remarks/>
    DataBaseID,

    /// <remarks/>
    DataNormalized,

    /// <remarks/>
    Delay,

    /// <remarks/>
    Description,

    /// <remarks/>
    DetectionMode,

    /// <remarks/>
    DetectorGain,

    /// <remarks/>
    DetectorSensitivity,

    /// <remarks/>
    DetectorType,

    /// <remarks/>
    DetectorVoltage,

    /// <remarks/>
    DeviceFirmwareVersion,

    /// <remarks/>
    DeviceManufacturer,

    /// <remarks/>
    DeviceName,

    /// <remarks/>
    DeviceSerialNumber,

    /// <remarks/>
    Duration,

    /// <remarks/>
    EmissionBandwidth,

    /// <remarks/>
    EmissionPolarization,

    /// <remarks/>
    EmissionWavelength,

    /// <remarks/>
    ExcitationBandwidth,

    /// <remarks/>
    ExcitationPolarization,

    /// <remarks/>
    ExcitationWavelength,

    /// <remarks/>
    ExposureTime,

    /// <remarks/>
    FileUri,

    /// <remarks/>
    FilterBandwidth,

    /// <remarks/>
    FilterCenterWavelength,

    /// <remarks/>
    FilterDescription,

    /// <remarks/>
    FilterFunction,

    /// <remarks/>
    FilterType,

    /// <remarks/>
    FirmwareVersion,

    /// <remarks/>
    FocusPosition,

    /// <remarks/>
    Gain,

    /// <remarks/>
    GateTime,

    /// <remarks/>
    Humidity,

    /// <remarks/>
    ID,

    /// <remarks/>
    InstrumentDescription,

    /// <remarks/>
    IntegrationTime,

    /// <remarks/>
    LabwareDescription,

    /// <remarks/>
    LabwareId,

    /// <remarks/>
    LabwareType,

    /// <remarks/>
    LastEditedBy,

    /// <remarks/>
    LastEditionDate,

    /// <remarks/>
    Length,

    /// <remarks/>
    LightIntensity,

    /// <remarks/>
    LightSource,

    /// <remarks/>
    Manufacturer,

    /// <remarks/>
    MassMinimum,

    /// <remarks/>
    MaximumCounts,

    /// <remarks/>
    MeasuredTemperature,

    /// <remarks/>
    MeasurementArea,

    /// <remarks/>
    MeasurementCycles,

    /// <remarks/>
    MeasurementInterval,

    /// <remarks/>
    MeasurementTime,

    /// <remarks/>
    MethodCreatedBy,

    /// <remarks/>
    MethodCreationDate,

    /// <remarks/>
    MethodDescription,

    /// <remarks/>
    MethodDuration,

    /// <remarks/>
    MethodFileUri,

    /// <remarks/>
    MethodID,

    /// <remarks/>
    MethodLastEditedBy,

    /// <remarks/>
    MethodLastEditionDate,

    /// <remarks/>
    MethodName,

    /// <remarks/>
    MethodStartTime,

    /// <remarks/>
    MethodVersion,

    /// <remarks/>
    MinimumCounts,

    /// <remarks/>
    Mode,

    /// <remarks/>
    Name,

    /// <remarks/>
    Notes,

    /// <remarks/>
    NumberOfLightPulses,

    /// <remarks/>
    NumberOfMeasurements,

    /// <remarks/>
    OperatingSystem,

    /// <remarks/>
    OperatorID,

    /// <remarks/>
    OperatorName,

    /// <remarks/>
    Parameters,

    /// <remarks/>
    Partition,

    /// <remarks/>
    Polarization,

    /// <remarks/>
    Protocol,

    /// <remarks/>
    PulsePower,

    /// <remarks/>
    PulseWidth,

    /// <remarks/>
    Reference,

    /// <remarks/>
    Repeats,

    /// <remarks/>
    Resolution,

    /// <remarks/>
    ResultFileUri,

    /// <remarks/>
    SampleConcentration,

    /// <remarks/>
    SampleDescription,

    /// <remarks/>
    SampleName,

    /// <remarks/>
    SampleType,

    /// <remarks/>
    Sensitivity,

    /// <remarks/>
    SerialNumber,

    /// <remarks/>
    SiLALabwareDatabaseId,

    /// <remarks/>
    StartTime,

    /// <remarks/>
    TRFDelay,

    /// <remarks/>
    TRFGateTime,

    /// <remarks/>
    Temperature,

    /// <remarks/>
    TemperatureSetPoint,

    /// <remarks/>
    Type,

    /// <remarks/>
    Unit,

    /// <remarks/>
    Version,

    /// <remarks/>
    Voltage,

    /// <remarks/>
    Volume,

    /// <remarks/>
    Wavelength,

    /// <remarks/>
    WavelengthMaximum,

    /// <remarks/>
    WavelengthMinimum,

    /// <remarks/>
    Wavenumber,

    /// <remarks/>
    WavenumberMaximum,

    /// <remarks/>
    WavenumberMinimum,

    /// <remarks/>
    Weight,

    /// <remarks/>
    WellName,

    /// <remarks/>
    WellNumber,

    /// <remarks/>
    XPosition,

    /// <remarks/>
    YPosition,

    /// <remarks/>
    ZPosition,

    /// <remarks/>
    complexProperty,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
[XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType1 {

    /// <remarks/>
    AbsorptionBandwidth,

    /// <remarks/>
    AbsorptionPolarization,

    /// <remarks/>
    AbsorptionWavelength,

    /// <remarks/>
    AmbientPressure,

    /// <remarks/>
    AmbientTemperature,

    /// <remarks/>
    AnalysisDescription,

    /// <remarks/>
    AnalysisMode,

    /// <remarks/>
    AnalysisParameters,

    /// <remarks/>
    AnalysisProtocol,

    /// <remarks/>
    AngleMaximum,

    /// <remarks/>
    AngleMinimum,

    /// <remarks/>
    AssayDescription,

    /// <remarks/>
    AssayName,

    /// <remarks/>
    AttenuationLevel,

    /// <remarks/>
    AttenuatorMode,

    /// <remarks/>
    AutofluorescenceCorrection,

    /// <remarks/>
    BackgroundCorrection,

    /// <remarks/>
    Bandwidth,

    /// <remarks/>
    BeamSplitterDescription,

    /// <remarks/>
    BeamSplitterType,

    /// <remarks/>
    CO2Concentration,

    /// <remarks/>
    CalibrationFileUri,

    /// <remarks/>
    CalibrationMethod,

    /// <remarks/>
    CalibrationTime,

    /// <remarks/>
    ChannelNumber,

    /// <remarks/>
    ChemicalShiftMaximum,

    /// <remarks/>
    ChemicalShiftMinimum,

    /// <remarks/>
    Comment,

    /// <remarks/>
    ComputerName,

    /// <remarks/>
    Concentration,

    /// <remarks/>
    CreatedBy,

    /// <remarks/>
    CreationDate,

    /// <remarks/>
    DataBaseID,

    /// <remarks/>
    DataNormalized,

    /// <remarks/>
    Delay,

    /// <remarks/>
    Description,

    /// <remarks/>
    DetectionMode,

    /// <remarks/>
    DetectorGain,

    /// <remarks/>
    DetectorSensitivity,

    /// <remarks/>
    DetectorType,

    /// <remarks/>
    DetectorVoltage,

    /// <remarks/>
    DeviceFirmwareVersion,

    /// <remarks/>
    DeviceManufacturer,

    /// <remarks/>
    DeviceName,

    /// <remarks/>
    DeviceSerialNumber,

    /// <remarks/>
    Duration,

    /// <remarks/>
    EmissionBandwidth,

    /// <remarks/>
    EmissionPolarization,

    /// <remarks/>
    EmissionWavelength,

    /// <remarks/>
    ExcitationBandwidth,

    /// <remarks/>
    ExcitationPolarization,

    /// <remarks/>
    ExcitationWavelength,

    /// <remarks/>
    ExposureTime,

    /// <remarks/>
    FileUri,

    /// <remarks/>
    FilterBandwidth,

    /// <remarks/>
    FilterCenterWavelength,

    /// <remarks/>
    FilterDescription,

    /// <remarks/>
    FilterFunction,

    /// <remarks/>
    FilterType,

    /// <remarks/>
    FirmwareVersion,

    /// <remarks/>
    FocusPosition,

    /// <remarks/>
    Gain,

    /// <remarks/>
    GateTime,

    /// <remarks/>
    Humidity,

    /// <remarks/>
    ID,

    /// <remarks/>
    InstrumentDescription,

    /// <remarks/>
    IntegrationTime,

    /// <remarks/>
    LabwareDescription,

    /// <remarks/>
    LabwareId,

    /// <remarks/>
    LabwareType,

    /// <remarks/>
    LastEditedBy,

    /// <remarks/>
    LastEditionDate,

    /// <remarks/>
    Length,

    /// <remarks/>
    LightIntensity,

    /// <remarks/>
    LightSource,

    /// <remarks/>
    Manufacturer,

    /// <remarks/>
    MassMinimum,

    /// <remarks/>
    MaximumCounts,

    /// <remarks/>
    MeasuredTemperature,

    /// <remarks/>
    MeasurementArea,

    /// <remarks/>
    MeasurementCycles,

    /// <remarks/>
    MeasurementInterval,

    /// <remarks/>
    MeasurementTime,

    /// <remarks/>
    MethodCreatedBy,

    /// <remarks/>
    MethodCreationDate,

    /// <remarks/>
    MethodDescription,

    /// <remarks/>
    MethodDuration,

    /// <remarks/>
    MethodFileUri,

    /// <remarks/>
    MethodID,

    /// <remarks/>
    MethodLastEditedBy,

    /// <remarks/>
    MethodLastEditionDate,

    /// <remarks/>
    MethodName,

    /// <remarks/>
    MethodStartTime,

    /// <remarks/>
    MethodVersion,

    /// <remarks/>
    MinimumCounts,

    /// <remarks/>
    Mode,

    /// <remarks/>
    Name,

    /// <remarks/>
    Notes,

    /// <remarks/>
    NumberOfLightPulses,

    /// <remarks/>
    NumberOfMeasurements,

    /// <remarks/>
    OperatingSystem,

    /// <remarks/>
    OperatorID,

    /// <remarks/>
    OperatorName,

    /// <remarks/>
    Parameters,

    /// <remarks/>
    Partition,

    /// <remarks/>
    Polarization,

    /// <remarks/>
    Protocol,

    /// <remarks/>
    PulsePower,

    /// <remarks/>
    PulseWidth,

    /// <remarks/>
    Reference,

    /// <remarks/>
    Repeats,

    /// <remarks/>
    Resolution,

    /// <remarks/>
    ResultFileUri,

    /// <remarks/>
    SampleConcentration,

    /// <remarks/>
    SampleDescription,

    /// <remarks/>
    SampleName,

    /// <remarks/>
    SampleType,

    /// <remarks/>
    Sensitivity,

    /// <remarks/>
    SerialNumber,

    /// <remarks/>
    SiLALabwareDatabaseId,

    /// <remarks/>
    StartTime,

    /// <remarks/>
    TRFDelay,

    /// <remarks/>
    TRFGateTime,

    /// <remarks/>
    Temperature,

    /// <remarks/>
    TemperatureSetPoint,

    /// <remarks/>
    Type,

    /// <remarks/>
    Unit,

    /// <remarks/>
    Version,

    /// <remarks/>
    Voltage,

    /// <remarks/>
    Volume,

    /// <remarks/>
    Wavelength,

    /// <remarks/>
    WavelengthMaximum,

    /// <remarks/>
    WavelengthMinimum,

    /// <remarks/>
    Wavenumber,

    /// <remarks/>
    WavenumberMaximum,

    /// <remarks/>
    WavenumberMinimum,

    /// <remarks/>
    Weight,

    /// <remarks/>
    WellName,

    /// <remarks/>
    WellNumber,

    /// <remarks/>
    XPosition,

    /// <remarks/>
    YPosition,

    /// <remarks/>
    ZPosition,

    /// <remarks/>
    complexProperty,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum commonPropertyListWithNameTypeDetectionMode {

    /// <remarks/>
    Fluorescence,

    /// <remarks/>
    Absorption,

    /// <remarks/>
    Luminescence,

    /// <remarks/>
    [XmlEnum("Fluorescence Polarization (FP)")]
    FluorescencePolarizationFP,

    /// <remarks/>
    FRET,

    /// <remarks/>
    TRF,

    /// <remarks/>
    [XmlEnum("Circular Dichroism(CD)")]
    CircularDichroismCD,

    /// <remarks/>
    Raman,

    /// <remarks/>
    [XmlEnum("Infrared(IR)")]
    InfraredIR,

    /// <remarks/>
    [XmlEnum("Linear Dichroism (LD)")]
    LinearDichroismLD,

    /// <remarks/>
    Other,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum commonPropertyListWithNameTypeDetectorType {

    /// <remarks/>
    PMT,

    /// <remarks/>
    CCD,

    /// <remarks/>
    [XmlEnum("intensified CCD")]
    intensifiedCCD,

    /// <remarks/>
    [XmlEnum("cooled CCD")]
    cooledCCD,

    /// <remarks/>
    CMOS,

    /// <remarks/>
    Photodiode,

    /// <remarks/>
    [XmlEnum("Avalanche Photo diode (APD)")]
    AvalanchePhotodiodeAPD,

    /// <remarks/>
    Bolometer,

    /// <remarks/>
    [XmlEnum("red enhanced PMT")]
    redenhancedPMT,

    /// <remarks/>
    MCP,

    /// <remarks/>
    Other,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum commonPropertyListWithNameTypeFilterFunction {

    /// <remarks/>
    excitation,

    /// <remarks/>
    emission,

    /// <remarks/>
    [XmlEnum("emission parallel")]
    emissionparallel,

    /// <remarks/>
    [XmlEnum("emission perpendicular")]
    emissionperpendicular,

    /// <remarks/>
    [XmlEnum("emission magic angle")]
    emissionmagicangle,

    /// <remarks/>
    Other,

    /// <remarks/>
    [XmlEnum("")]
    Item,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum commonPropertyListWithNameTypeFilterType {

    /// <remarks/>
    bandpass,

    /// <remarks/>
    lowpass,

    /// <remarks/>
    highpass,

    /// <remarks/>
    dichroic,

    /// <remarks/>
    beamsplitter,

    /// <remarks/>
    attenuator,

    /// <remarks/>
    other,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum commonPropertyListWithNameTypeLightSource {

    /// <remarks/>
    [XmlEnum("Xe-lamp")]
    Xelamp,

    /// <remarks/>
    [XmlEnum("halogen lamp")]
    halogenlamp,

    /// <remarks/>
    [XmlEnum("D2-lamp")]
    D2lamp,

    /// <remarks/>
    DiodeLaser,

    /// <remarks/>
    [XmlEnum("N2-Laser")]
    N2Laser,

    /// <remarks/>
    [XmlEnum("YAG-Laser")]
    YAGLaser,

    /// <remarks/>
    [XmlEnum("Ti:Sapphire-Laser")]
    TiSapphireLaser,

    /// <remarks/>
    [XmlEnum("Excimer Laser")]
    ExcimerLaser,

    /// <remarks/>
    OPO,

    /// <remarks/>
    Other,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum commonPropertyListWithNameTypePolarization {

    /// <remarks/>
    parallel,

    /// <remarks/>
    perpendicular,

    /// <remarks/>
    [XmlEnum("magic angle")]
    magicangle,

    /// <remarks/>
    other,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum experimentTypeEnumType {

    /// <remarks/>
    Measurement,

    /// <remarks/>
    ReagentTransfer,

    /// <remarks/>
    ContainerContent,

    /// <remarks/>
    SampleRole,

    /// <remarks/>
    InventoryContent,

    /// <remarks/>
    Other,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum labwareDefinitionType {

    /// <remarks/>
    Sila,

    /// <remarks/>
    Other,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum sampleRoleType {

    /// <remarks/>
    [XmlEnum("high control")]
    highcontrol,

    /// <remarks/>
    sample,

    /// <remarks/>
    [XmlEnum("low control")]
    lowcontrol,

    /// <remarks/>
    empty,

    /// <remarks/>
    [XmlEnum("reference 1")]
    reference1,

    /// <remarks/>
    [XmlEnum("reference 2")]
    reference2,

    /// <remarks/>
    [XmlEnum("reference 3")]
    reference3,

    /// <remarks/>
    [XmlEnum("reference 4")]
    reference4,

    /// <remarks/>
    other,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum sampleTypeEnum {

    /// <remarks/>
    Compound,

    /// <remarks/>
    Solvent,

    /// <remarks/>
    Buffer,

    /// <remarks/>
    Other,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum unitConcentrationEnum {

    /// <remarks/>
    [XmlEnum("g/l")]
    gl,

    /// <remarks/>
    [XmlEnum("mg/ml")]
    mgml,

    /// <remarks/>
    [XmlEnum("µg/ml")]
    µgml,

    /// <remarks/>
    [XmlEnum("µg/µl")]
    µgµl,

    /// <remarks/>
    M,

    /// <remarks/>
    mM,

    /// <remarks/>
    µM,

    /// <remarks/>
    nM,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum unitElectricalEnum {

    /// <remarks/>
    A,

    /// <remarks/>
    mA,

    /// <remarks/>
    µA,

    /// <remarks/>
    nA,

    /// <remarks/>
    pA,

    /// <remarks/>
    V,

    /// <remarks/>
    mV,

    /// <remarks/>
    µV,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum unitLengthEnum {

    /// <remarks/>
    m,

    /// <remarks/>
    cm,

    /// <remarks/>
    mm,

    /// <remarks/>
    µm,

    /// <remarks/>
    nm,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum unitMassEnum {

    /// <remarks/>
    kg,

    /// <remarks/>
    g,

    /// <remarks/>
    mg,

    /// <remarks/>
    µg,

    /// <remarks/>
    ng,

    /// <remarks/>
    pg,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum unitOthersEnum {

    /// <remarks/>
    [XmlEnum("cm-1")]
    cm1,

    /// <remarks/>
    [XmlEnum("%")]
    Item,

    /// <remarks/>
    deg,

    /// <remarks/>
    RLU,

    /// <remarks/>
    RFU,

    /// <remarks/>
    [XmlEnum("%rH")]
    rH,

    /// <remarks/>
    kD,

    /// <remarks/>
    N,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum unitPowerEnum {

    /// <remarks/>
    W,

    /// <remarks/>
    mW,

    /// <remarks/>
    µW,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum unitPressureEnum {

    /// <remarks/>
    bar,

    /// <remarks/>
    mbar,

    /// <remarks/>
    Pa,

    /// <remarks/>
    HPa,

    /// <remarks/>
    MPa,

    /// <remarks/>
    GPa,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum unitTemperatureEnum {

    /// <remarks/>
    C,

    /// <remarks/>
    K,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum unitTimeEnum {

    /// <remarks/>
    s,

    /// <remarks/>
    ms,

    /// <remarks/>
    µs,

    /// <remarks/>
    ns,

    /// <remarks/>
    ps,

    /// <remarks/>
    fs,
}

/// <remarks/>
[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
public enum unitVolumeEnum {

    /// <remarks/>
    l,

    /// <remarks/>
    ml,

    /// <remarks/>
    µl,

    /// <remarks/>
    nl,

    /// <remarks/>
    pl,
}
}
