using System.Text;

namespace ZENVATRO {
    public class WriteUTF8 {

    public string writeUTF8(string word) {
        // Converts the string to bytes in the system ANSI code page and decodes them as UTF-8.
        // Non-ASCII characters then come out altered.
        byte[] utfBytes = Encoding.Default.GetBytes(word);
        string wordUTF8 = Encoding.UTF8.GetString(utfBytes);
        return wordUTF8;
    }
}
}
