// Stand-in for the Windows Script Host COM type library (IWshRuntimeLibrary): only what the
// installer's CreateShortcut uses. Save writes a Shell Link (.lnk) file with the description,
// target path and working directory as its string data.
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
        }

        public string Description { get; set; }
        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(fullName)))
            {
                // ShellLinkHeader: size, CLSID 00021401-0000-0000-C000-000000000046,
                // flags HasName | HasRelativePath | HasWorkingDir | IsUnicode.
                writer.Write(0x4C);
                writer.Write(new byte[] { 0x01, 0x14, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 });
                writer.Write(0x04 | 0x08 | 0x10 | 0x80);
                writer.Write(new byte[4 + 3 * 8 + 4 + 4]);
                writer.Write(1); // SW_SHOWNORMAL
                writer.Write(new byte[2 + 2 + 4 + 4]);
                foreach (string s in new[] { Description ?? "", TargetPath ?? "", WorkingDirectory ?? "" })
                {
                    writer.Write((ushort)s.Length);
                    writer.Write(Encoding.Unicode.GetBytes(s));
                }
                writer.Write(0); // terminal block
            }
        }
    }
}
