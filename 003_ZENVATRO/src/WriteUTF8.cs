using System.Text;

namespace ZENVATRO {
    public class WriteUTF8 {

    public string writeUTF8(string word) {
        // Converts the string to UTF-8 bytes and decodes them as UTF-8, so the text comes back
        // unchanged whatever the system code page.
        byte[] utfBytes = Encoding.UTF8.GetBytes(word);
        return Encoding.UTF8.GetString(utfBytes);
    }
}
}
