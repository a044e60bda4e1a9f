namespace ZENVATRO
{
	/// <summary>
	/// Analysis types of the rules file (element "Analysistype").
	/// </summary>
	public enum Auswerteart
	{
		AccuracyVCM,
		Uniformity,
		Precision,
		Slope,
		MaxVCM,
		MinVCM,
		MaxLID,
		AccuracyLID,
		UniformityLID,
		PrecisionLID
	}
}
