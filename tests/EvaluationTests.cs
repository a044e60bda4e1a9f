/*
 * Runs the evaluation in a fresh temporary directory. Each test builds a tab-separated log and a
 * rules object, then calls XFDFWriter.getData, which writes a result file and returns named
 * fields. The tests read those fields back: "1B" holds the first analysis verdict, "1E" its
 * measured value and "Endergebnis" the overall result. Further tests cover rule and template
 * selection by serial number, the XML round trip of the rules, the exceptions raised for bad
 * input, and the certificate that PDFCreater makes from the fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xunit;
using ZENVATRO;

// The evaluation job as ZENVATROForm joins it: rules file -> XFDFWriter.getData -> PDFCreater.createPDF.
public class EvaluationTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each test, so each test gets its own directory, and Dispose
	/// deletes it with everything written there.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "zenvatro-" + Guid.NewGuid().ToString("N"));

	public EvaluationTests()
	{
		Directory.CreateDirectory(dir);
	}

	public void Dispose()
	{
		Directory.Delete(dir, true);
	}

	/// <summary>
	/// A log with one row a second: Scan, Zeit, five sensors, two lids, ambient temperature.
	/// </summary>
	string Log(Func<int, double[]> values, int rows = 131, int sensors = 5, string name = "log.csv")
	{
		// The header names the columns Scan, Zeit, S1 to Sn, LID1, LID2 and Umgebungstemperatur,
		// and the tests that move or drop columns depend on these names.
		var lines = new List<string> { string.Join("\t", new[] { "Scan", "Zeit" }.Concat(Enumerable.Range(1, sensors).Select(i => "S" + i)).Concat(new[] { "LID1", "LID2", "Umgebungstemperatur" })) };
		DateTime t0 = new DateTime(2026, 12, 1, 10, 0, 0);
		for (int i = 0; i < rows; i++)
		{
			double[] v = values(i);
			// Each value array has seven entries, five sensors followed by two lids. The row takes
			// the first `sensors` entries plus entries 5 and 6, so a four-sensor log drops entry
			// 4. Values get two invariant decimals, the time gets a ":000" milliseconds suffix,
			// and the ambient column is always 22.0.
			lines.Add(i + "\t" + t0.AddSeconds(i).ToString("dd.MM.yyyy HH:mm:ss") + ":000\t" + string.Join("\t", v.Take(sensors).Concat(v.Skip(5)).Select(x => x.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture))) + "\t22.0");
		}
		string path = Path.Combine(dir, name);
		File.WriteAllLines(path, lines);
		return path;
	}

	/// <summary>
	/// Seconds come in start/stop pairs, so (1, 1, 3, 3) builds the two single-second intervals
	/// 1..1 and 3..3. VersionStr and the single Auswertung are just enough for getData.
	/// </summary>
	static MyXMLData Rules(Auswerteart type, double[] limits, params int[] seconds)
	{
		var intervals = new List<Intervall>();
		for (int i = 0; i < seconds.Length; i += 2)
			intervals.Add(new Intervall { startZeit = TimeSpan.FromSeconds(seconds[i]), stopZeit = TimeSpan.FromSeconds(seconds[i + 1]) });
		return new MyXMLData { VersionStr = "t", AnalysisList = new List<Auswertung> { new Auswertung { AuswerteArt = type, LimitList = limits.ToList(), IntervalList = intervals } } };
	}

	List<AuswertungXFDF> Evaluate(MyXMLData rules, string log, DateTime calibration)
	{
		// The 365 is set against the calibration age: a calibration 366 days back gets the expiry
		// message in the test below.
		return new XFDFWriter('\t').getData(rules, log, new LogisticData(), Path.Combine(dir, "result.txt"), calibration, 365, '\t');
	}

	static string Field(List<AuswertungXFDF> fields, string name)
	{
		// Single throws when the field is missing or appears twice, so a lookup also checks that
		// the name is unique.
		return fields.Single(f => f.Name == name).Value;
	}

	[Fact]
	public void ShippedRulesEvaluateLogIntoResultFileAndCertificate()
	{
		// The shipped rules file for serial 1234 comes through the AnalysisRule threshold list,
		// the same lookup whose selection is tested at the end.
		MyXMLData rules = new XMLReader().getXMLData(new _AnalysisRule("AnalysisRule").GetFilename(1234));
		Assert.Equal("1.0", rules.VersionStr);
		// With 131 rows the log spans 0 to 130 seconds. The lids hold 55.2 and 55.0, so their mean
		// is 55.10, the value the AccuracyLID row expects.
		string log = Log(i => new[] { 55.0 + i % 2 * 0.1, 55.1, 55.0, 55.0, 55.0, 55.2, 55.0 });
		var logistic = new LogisticData { ODTCSerialNumber = "1234", AnalysisRulesVersion = rules.VersionStr };
		string resultFile = Path.Combine(dir, "result.txt");

		var fields = new XFDFWriter('\t').getData(rules, log, logistic, resultFile, DateTime.Now.AddDays(-10), 365, '\t');

		string result = File.ReadAllText(resultFile);
		Assert.Contains("ODTC serial number: 1234", result);
		Assert.Contains("Endergebnis: FAILED", result);
		// A result row reads, tab by tab: analysis name, verdict, lower limit, upper limit,
		// measured value, interval start and interval stop.
		Assert.Contains("AccuracyVCM\tPASSED\t54.7\t55.3\t55.03\t00:01:00\t00:02:00", result);
		Assert.Contains("MaxVCM\tFAILED\t104\t55.04", result);
		Assert.Contains("AccuracyLID\tPASSED\t54.7\t55.3\t55.10\t00:01:10\t00:01:20", result);

		// Points the CertificatePath setting in the config of the assembly that holds PDFCreater
		// at this test's directory before the certificate is made.
		var config = System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(PDFCreater).Assembly.Location);
		config.AppSettings.Settings["CertificatePath"].Value = dir + "/";
		config.Save();
		var pdfCreater = new PDFCreater { PdfTemplateName = new _CertificationTemplate("CertificationTemplate").GetFilename(1234) };
		string pdf = pdfCreater.createPDF(fields, "certificate.pdf", false, null);
		// The external pdftotext tool writes the PDF text to standard output ("-"), so this test
		// needs that tool on the path.
		var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
		string text = pdftotext.StandardOutput.ReadToEnd();
		pdftotext.WaitForExit();
		Assert.Contains("AccuracyLID", text);
		Assert.Contains("55.03", text);
		Assert.Contains("1234", text);
	}

	[Theory]
	[InlineData(Auswerteart.AccuracyVCM, 55.0, 56.0, "PASSED")] // bounds inclusive
	[InlineData(Auswerteart.AccuracyLID, 55.0, 56.0, "FAILED")] // bounds exclusive
	[InlineData(Auswerteart.MaxVCM, 55.0, 0, "FAILED")]         // must lie above
	[InlineData(Auswerteart.MinVCM, 55.5, 0, "PASSED")]         // must lie below
	[InlineData(Auswerteart.UniformityLID, 0.0, 0, "PASSED")]   // spread of equal lids may equal the limit
	public void LimitsDecideEachAnalysis(Auswerteart type, double limit1, double limit2, string expected)
	{
		// Ten rows with every value at 55.0 over 2..5 give a measured 55.0, so only the type and
		// its limits decide each case. For example, MaxVCM with limit 55.0 fails because 55.0 does
		// not lie above it.
		string log = Log(i => new[] { 55.0, 55.0, 55.0, 55.0, 55.0, 55.0, 55.0 }, 10);
		var fields = Evaluate(Rules(type, new[] { limit1, limit2 }, 2, 5), log, DateTime.Now);
		Assert.Equal(expected, Field(fields, "1B"));
	}

	[Fact]
	public void PrecisionAndSlopeAreStrictAndUseEveryInterval()
	{
		// Sensors rise 3 degrees a second: the interval means are 6 apart, the slope is 3.
		string log = Log(i => Enumerable.Repeat(3.0 * i, 7).ToArray(), 10);
		// The single rows 1 and 3 hold 3 and 9, whose means are 6 apart. That equals the limit of
		// 6.0, and because the comparison is strict the analysis fails.
		var precision = Evaluate(Rules(Auswerteart.Precision, new[] { 6.0 }, 1, 1, 3, 3), log, DateTime.Now);
		Assert.Equal("FAILED", Field(precision, "1B"));
		Assert.Equal("6.00", Field(precision, "1E"));
		Assert.Equal("00:00:03", Field(precision, "1I"));
		// Over 2..6 the values rise by 3 each second, and a slope of 3 lies above 2.9, so the
		// analysis passes.
		var slope = Evaluate(Rules(Auswerteart.Slope, new[] { 2.9 }, 2, 6), log, DateTime.Now);
		Assert.Equal("PASSED", Field(slope, "1B"));
		Assert.Equal("3.00", Field(slope, "1E"));
	}

	[Fact]
	public void IntervalSelectsSamplesByElapsedTimeInclusive()
	{
		// Row i holds i, so the mean over 00:00:03..00:00:05 is 4.
		string log = Log(i => Enumerable.Repeat((double)i, 7).ToArray(), 10);
		// Rows 3, 4 and 5 hold 3, 4 and 5, and their mean of 4 lies inside 3.9..4.1. The overall
		// result passes because the only analysis passes and the calibration date is today.
		var fields = Evaluate(Rules(Auswerteart.AccuracyVCM, new[] { 3.9, 4.1 }, 3, 5), log, DateTime.Now);
		Assert.Equal("4.00", Field(fields, "1E"));
		Assert.Equal("PASSED", Field(fields, "Endergebnis"));
	}

	[Fact]
	public void ExpiredCalibrationFailsAPassingEvaluation()
	{
		string log = Log(i => Enumerable.Repeat(55.0, 7).ToArray(), 10);
		var fields = Evaluate(Rules(Auswerteart.AccuracyVCM, new[] { 54.0, 56.0 }, 2, 5), log, DateTime.Now.AddDays(-366));
		Assert.Equal("PASSED", Field(fields, "1B"));
		Assert.Equal("FAILED - ATTENTION: CALIBRATION OF ODTC Verification Tool EXPIRED!", Field(fields, "Endergebnis"));
	}

	[Fact]
	public void BadInputRaisesTheProgramsOwnExceptions()
	{
		var rules = Rules(Auswerteart.AccuracyVCM, new[] { 54.0, 56.0 }, 2, 5);
		string good = Log(i => Enumerable.Repeat(55.0, 7).ToArray(), 10);
		// The cases are, in order: the .txt extension, the reversed interval 5..2, four sensor
		// columns instead of five, and an interval ending at 20 s in a log that ends at 9 s. Each
		// exception must carry an EMsg.
		Assert.NotNull(Assert.Throws<FileOpenException>(() => Evaluate(rules, Path.ChangeExtension(good, ".txt"), DateTime.Now)).EMsg);
		Assert.NotNull(Assert.Throws<IntervalException>(() => Evaluate(Rules(Auswerteart.AccuracyVCM, new[] { 54.0, 56.0 }, 5, 2), good, DateTime.Now)).EMsg);
		string fourSensors = Log(i => Enumerable.Repeat(55.0, 7).ToArray(), 10, 4, "four.csv");
		Assert.NotNull(Assert.Throws<InvalidNumberOfColumnException>(() => Evaluate(rules, fourSensors, DateTime.Now)).EMsg);
		Assert.NotNull(Assert.Throws<FileLengthException>(() => Evaluate(Rules(Auswerteart.AccuracyVCM, new[] { 54.0, 56.0 }, 2, 20), good, DateTime.Now)).EMsg);
	}

	[Fact]
	public void MissingLogOrTemplateRaisesInsteadOfPromptingWithoutEnd()
	{
		var rules = Rules(Auswerteart.AccuracyVCM, new[] { 54.0, 56.0 }, 2, 5);
		// Both calls run in tasks and wait at most 10 s. A call that blocked would make Wait
		// return false without throwing, so Assert.Throws would fail instead of the test hanging.
		Task log = Task.Run(() => Evaluate(rules, Path.Combine(dir, "missing.csv"), DateTime.Now));
		Task pdf = Task.Run(() => new PDFCreater { PdfTemplateName = Path.Combine(dir, "missing.pdf") }.createPDF(new List<AuswertungXFDF>(), "c.pdf", false, null));
		Assert.IsType<FileNotFoundException>(Assert.Throws<AggregateException>(() => log.Wait(10000)).InnerException);
		Assert.IsType<FileNotFoundException>(Assert.Throws<AggregateException>(() => pdf.Wait(10000)).InnerException);
	}

	[Theory]
	[InlineData(Auswerteart.AccuracyVCM)]
	[InlineData(Auswerteart.AccuracyLID)]
	public void IntervalBoundsInALoggingGapTakeTheNextRow(Auswerteart type)
	{
		// Row i holds i; no row was logged at 00:00:03 and 00:00:07, so 3..7 takes rows 4, 5, 6 and 8.
		string log = Log(i => Enumerable.Repeat((double)i, 7).ToArray(), 10);
		File.WriteAllLines(log, File.ReadAllLines(log).Where((line, n) => n != 4 && n != 8));
		Assert.Equal("5.75", Field(Evaluate(Rules(type, new[] { 0.0, 10.0 }, 3, 7), log, DateTime.Now), "1E"));
	}

	[Fact]
	public void EachAnalysisReadsItsOwnColumns()
	{
		// Sensors at 55, lids rising 3 a second and standing before the sensors.
		string log = Log(i => new[] { 55.0, 55.0, 55.0, 55.0, 55.0, 3.0 * i, 3.0 * i }, 10);
		// Moves LID1 and LID2 in front of S1..S5. Uniformity over the sensors at 55 must give
		// 0.00, and PrecisionLID over the lids (3 and 9) must give 6.00, so both analyses have to
		// find their columns by header rather than by position.
		File.WriteAllLines(log, File.ReadAllLines(log).Select(line => line.Split('\t')).Select(c => string.Join("\t", c.Take(2).Concat(c.Skip(7).Take(2)).Concat(c.Skip(2).Take(5)).Concat(c.Skip(9)))));
		Assert.Equal("0.00", Field(Evaluate(Rules(Auswerteart.Uniformity, new[] { 0.2 }, 2, 5), log, DateTime.Now), "1E"));
		Assert.Equal("6.00", Field(Evaluate(Rules(Auswerteart.PrecisionLID, new[] { 6.0 }, 1, 1, 3, 3), log, DateTime.Now), "1E"));
	}

	[Fact]
	public void AveragesStayWithTheCallerThroughLaterCalculations()
	{
		// Row i holds i: the averages over 00:00:02..00:00:05 are 2 to 5, rising 1 a second.
		string log = Log(i => Enumerable.Repeat((double)i, 7).ToArray(), 10);
		// The list from getAverageLid is checked after a later getDifferenceMaxToMin on the same
		// analyzer, so that second call must leave the averages it returned as they were.
		var lid = new LidAnalyzer();
		List<double> lidAverages = lid.getAverageLid(log, "00:00:02", "00:00:05");
		lid.getDifferenceMaxToMin(log, "00:00:02", "00:00:05");
		Assert.Equal(3.5, lid.getUniformity(lidAverages));
		var block = new SensorLogEvaluator();
		Assert.Equal(1.0, block.getSlope(block.getTime(log, "00:00:02", "00:00:05"), block.getAveragePelnorix(log, "00:00:02", "00:00:05")));
	}

	[Fact]
	public void IntervalTimesKeepTheirMillisecondsThroughTheRulesFile()
	{
		var rules = Rules(Auswerteart.AccuracyVCM, new[] { 54.0, 56.0 }, 1, 2);
		// 1005 ms and 2050 ms carry sub-second parts that must survive serialisation with
		// XmlSerializer and reading back through XMLReader.
		rules.AnalysisList[0].IntervalList[0] = new Intervall { startZeit = TimeSpan.FromMilliseconds(1005), stopZeit = TimeSpan.FromMilliseconds(2050) };
		string file = Path.Combine(dir, "rules.xml");
		using (FileStream fs = File.Create(file))
			new XmlSerializer(typeof(MyXMLData)).Serialize(fs, rules);
		Intervall read = new XMLReader().getXMLData(file).AnalysisList[0].IntervalList[0];
		Assert.Equal(TimeSpan.FromMilliseconds(1005), read.startZeit);
		Assert.Equal(TimeSpan.FromMilliseconds(2050), read.stopZeit);
	}

	[Fact]
	public void RulesAndTemplatesAreChosenByTheLastThresholdNotAboveTheSerial()
	{
		// Add parses "threshold,file" and returns false when the threshold is not a number. The
		// serial 50, which is below every threshold, still gets the first file.
		var rule = new _AnalysisRule();
		Assert.True(rule.Add("100,a.xml"));
		Assert.True(rule.Add("200,b.xml"));
		Assert.False(rule.Add("x,c.xml"));
		Assert.Equal("a.xml", rule.GetFilename(50));
		Assert.Equal("a.xml", rule.GetFilename(199));
		Assert.Equal("b.xml", rule.GetFilename(200));
	}
}
