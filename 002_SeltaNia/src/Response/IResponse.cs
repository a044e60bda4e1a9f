namespace SeltaNia.Response
{
    /// <summary>
    /// Methods for SiLA Output
    /// </summary>
    public interface IResponse
    {
        /// <summary>
        /// Carries the schema location attribute of a serialized response.
        /// </summary>
        string NoNameSpaceSchemaLocation { get; set; }
    }
}
