using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using SeltaNia.SiLADocu;

/// <summary>
/// Contains all needed information to work with a command.
/// </summary>
[System.Serializable()]
public class CommandMetaData : System.ICloneable
{
    private string wsdlDocumentation;
    /// <summary>
    /// Gets the id of the command.
    /// </summary>
    public string CommandId { get; internal set; }

    [System.NonSerialized]
    private System.Delegate _standardExecute;
    [System.NonSerialized]
    private object tag;
    [System.NonSerialized]
    private SiLACommandDescription commandDescription;

    /// <summary>
    /// Not serialized, so after binary deserialization this field and CommandDescription are null.
    /// </summary>
    [System.NonSerialized]
    readonly System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SiLACommandDescription));

    /// <summary>
    /// Gets the wsdl documentation of the command.
    /// </summary>
    public string WsdlDocumentation
    {
        get
        {
            return wsdlDocumentation;
        }
        internal set
        {
            // Text that begins with an escaped "<" is taken as entity-encoded XML and decoded once
            // before parsing; anything else is stored as given.
            if (value.StartsWith("&lt;"))
            {
                wsdlDocumentation = Unescape(value);
            }
            else
                wsdlDocumentation = value;
            // Every assignment reparses the stored text, so CommandDescription always follows the
            // latest documentation.
            using (System.IO.TextReader sr = new System.IO.StringReader(wsdlDocumentation))
            {
                try
                {
                    // A parse failure is swallowed, leaving CommandDescription as it was before
                    // this assignment, so it can be null or describe an earlier value.
                    CommandDescription = serializer.Deserialize(sr) as SiLACommandDescription;
                }
                catch (System.Exception)
                {
                    ;
                }
            }
        }
    }

   

    /// <summary>
    /// Gets whether the command is a mandatory command as specified in SiLA 1.0. This is an
    /// information for you as user. The device does not react on that property.
    /// </summary>
    public bool IsMandatory { get; internal set; }
    /// <summary>
    /// Gets whether the command has to be invoked asynchronously. This means that the device
    /// will return a request id and send data events later to signal that the computation is
    /// finished. Look at the requirements section of SiLA 1.0 for further information about
    /// asynchronous commands.
    /// </summary>
    public bool IsAsynchronous { get; internal set; }
    /// <summary>
    /// Gets or sets the standard execute delegate that is needed for commands from SiLA Core.
    /// </summary>
    public System.Delegate StandardExecute
    {
        get { return _standardExecute; }
        internal set { _standardExecute = value; }
    }
    /// <summary>
    /// Gets or sets a generic tag. Useful to store whatever data you want in it.
    /// Is not serialized and your have to re-set it.
    /// </summary>
    public object Tag
    {
        get { return tag; }
        set { tag = value; }
    }

    public SiLACommandDescription CommandDescription
    {
        get { return commandDescription; }

        private set { commandDescription = value; }
    }

    /// <summary>
    /// Returns the command's id.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return CommandId;
    }

    /// <summary>
    /// Clone method for the command meta data. Replaces the tag with a new object if it is not null.
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
        // Shallow copy: the clone shares the delegate, the serializer and the parsed description
        // with this instance.
        var item = (CommandMetaData)MemberwiseClone();
        if (item.tag != null)
        {
            // A non-null tag is replaced by a fresh empty object, so the clone never shares the
            // caller's tag data.
            item.tag = new object();
        }
        return item;
    }

    private string Unescape(string text)
    {
        var doc = new XmlDocument();
        // Wrapping in one element lets LoadXml accept a fragment; InnerText then returns the text
        // with entities decoded, e.g. "&lt;a&gt;" becomes "<a>".
        string value = string.Format("<dummy>{0}</dummy>", text);
        doc.LoadXml(value);

        return doc.DocumentElement.InnerText;
    }

    /// <summary>
    /// Equality uses CommandId alone, matching GetHashCode, so two instances with the same id are
    /// equal whatever else differs.
    /// </summary>
    public override bool Equals(object obj)
    {
        CommandMetaData data = obj as CommandMetaData;

        if (data != null)
            return this.CommandId == data.CommandId;

        return false;
    }

    public override int GetHashCode()
    {
        // Throws when CommandId is null.
        return this.CommandId.GetHashCode();
    }
}
