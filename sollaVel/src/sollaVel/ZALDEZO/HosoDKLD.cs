/*
 * Pairs a NoiDungDK with three strings, two of which XmlSerializer writes as attributes rather
 * than elements.
 */
namespace sollaVel.ZALDEZO
{
    public class HosoDKLD
    {
        public NoiDungDK NoiDung { get; set; }

        [System.Xml.Serialization.XmlAttribute("xsd")]
        public string Xsd { get; set; }

        [System.Xml.Serialization.XmlAttribute("xsi")]
        public string Xsi { get; set; }

        public string CKy_Dvi { get; set; }

        /// <summary>
        /// Creating NoiDung here means a new instance never starts with it null.
        /// </summary>
        public HosoDKLD()
        {
            this.NoiDung = new NoiDungDK();
        }
    }
}
