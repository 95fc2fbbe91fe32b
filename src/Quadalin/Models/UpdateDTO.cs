/*
 * Shape of the XML the update service returns, holding a title, a version string and a
 * description. XmlSerializer reads it under the namespace given on the root.
 */
using System.Xml.Serialization;

namespace Quadalin.Models
{
    #region [Data Contract]

    [XmlRoot(Namespace = "http://schemas.datacontract.org/2004/07/TalleRelWebAPI.DTOs")]
    public class UpdateDTO
    {
        public UpdateDTO()
        {
        }

        public string Title { get; set; }

        public string UpdatedVersion { get; set; }

        public string Description { get; set; }
    }

    #endregion
}
