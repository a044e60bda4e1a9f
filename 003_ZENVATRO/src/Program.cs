/*
 * Holds two lookup tables of serial-number thresholds and file names, a self-painted progress bar,
 * and the entry point that starts the main form. Each table reads numbered "serial,file" entries
 * from the application settings into two parallel lists, then picks a file for a given serial by
 * walking those thresholds. The progress bar draws its own completed and remaining parts. Main
 * sets application-wide options before running the form.
 */
using SeltaNia;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace ZENVATRO
{
    /// <summary>
    /// serialnumber[i] and filename[i] describe one entry, so both lists always grow together and
    /// stay the same length.
    /// </summary>
    public class _AnalysisRule
    {
        List<uint> serialnumber;
        List<string> filename;
        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public _AnalysisRule()
        {
            name = "";
            serialnumber = new List<uint>();
            filename = new List<string>();
        }
        /// <summary>
        /// Keys are the index followed by the name: for name "X" it reads "0X", "1X" and so on,
        /// stopping at the first missing key or entry that Add rejects, so later entries are
        /// ignored.
        /// </summary>
        public _AnalysisRule(string Name)
        {
            name = Name;
            serialnumber = new List<uint>();
            filename = new List<string>();
            for(int i=0; ; i++)
            {
                string AnalysisRule = ConfigurationManager.AppSettings[i.ToString() + name];
                if (AnalysisRule == null) break;
                if (Add(AnalysisRule) == false) break;
            }
        }

        /// <summary>
        /// Fields after the second comma are ignored, so "100,a.txt,extra" stores 100 and "a.txt".
        /// </summary>
        public bool Add(string AnalysisRule)
        {
            if (AnalysisRule == null) return false;
            try
            {
                string[] splittedStr;
                splittedStr = AnalysisRule.Split(',');
                // A non-numeric, negative or oversized serial makes Convert throw; so does an
                // entry without a comma when reading index 1. Both make Add return false before
                // either list grows.
                string file = splittedStr[1];
                serialnumber.Add(Convert.ToUInt32(splittedStr[0]));
                filename.Add(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the file of the last entry whose serial is not above the current one and stops at
        /// the first larger threshold, so the result depends on the stored order. With (100,a) and
        /// (200,b), serial 150 gives a and 250 gives b. Serial 50 also gives a, because a value
        /// below every threshold falls back to the first file. An empty table gives "".
        /// </summary>
        public string GetFilename(uint Currentserialnumber)
        {
            if (serialnumber.Count() == 0) return "";
            string tempfilename = filename[0];
            for(int i=0; i< serialnumber.Count(); i++)
            {
                if (Currentserialnumber < serialnumber[i]) break;
                tempfilename = filename[i];
            }
            return tempfilename;
        }
    }
    public class _CertificationTemplate
    {
        List<uint> serialnumber;
        List<string> filename;
        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public _CertificationTemplate()
        {
            name = "";
            serialnumber = new List<uint>();
            filename = new List<string>();
        }
        /// <summary>
        /// Loads entries with the same index-plus-name keys and the same stopping rule as
        /// _AnalysisRule.
        /// </summary>
        public _CertificationTemplate(string Name)
        {
            name = Name;
            serialnumber = new List<uint>();
            filename = new List<string>();
            for (int i = 0; ; i++)
            {
                string CertificationTemplate = ConfigurationManager.AppSettings[i.ToString() + name];
                if (CertificationTemplate == null) break;
                if (Add(CertificationTemplate) == false) break;
            }
        }

        public bool Add(string CertificationTemplate)
        {
            if (CertificationTemplate == null) return false;
            try
            {
                string[] splittedStr;
                splittedStr = CertificationTemplate.Split(',');
                string file = splittedStr[1];
                serialnumber.Add(Convert.ToUInt32(splittedStr[0]));
                filename.Add(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same threshold walk as _AnalysisRule.GetFilename, including the fallback to the
        /// first file.
        /// </summary>
        public string GetFilename(uint Currentserialnumber)
        {
            if (serialnumber.Count() == 0) return "";
            string tempfilename = filename[0];
            for (int i = 0; i < serialnumber.Count(); i++)
            {
                if (Currentserialnumber < serialnumber[i]) break;
                tempfilename = filename[i];
            }
            return tempfilename;
        }
    }

    public class MyProgressBar : ProgressBar
    {
        public MyProgressBar()
        {
            // With UserPaint set, OnPaint draws the control instead of the native progress bar.
            this.SetStyle(ControlStyles.UserPaint, true);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rec = ClientRectangle;

            // The filled width is proportional to Value/Maximum. Value 30 of 100 on a 200-pixel
            // bar gives 60.
            rec.Width = (int)(rec.Width * ((double)Value / Maximum));
            // The themed bar is drawn first when supported, then both rectangles cover the whole
            // client area on top of it.
            if (ProgressBarRenderer.IsSupported)
                ProgressBarRenderer.DrawHorizontalBar(e.Graphics, ClientRectangle);
            // Salmon fills the completed part and green fills the remainder, starting where the
            // completed part ends.
            e.Graphics.FillRectangle(Brushes.LightSalmon, 0, 0, rec.Width, rec.Height);
            e.Graphics.FillRectangle(Brushes.LightGreen, rec.Width, 0, ClientRectangle.Width - rec.Width, rec.Height);
        }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            // This turns off the exception that is raised when controls are accessed from a thread
            // other than the UI thread.
            Control.CheckForIllegalCrossThreadCalls = false;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ZENVATROForm());
        }
    }
}
