/*
 * Carries ten virtual strings, a bool IsCloudCa and a CloudCa object, with no logic tying them
 * together.
 */
namespace sollaVel.ZALDEZO
{
    public class XmlToKhai
    {
        public virtual string BaseUrl { get; set; }

        public virtual string Resource { get; set; }

        public virtual string Token { get; set; }

        public virtual string DuongDan { get; set; }

        public virtual string DataFile { get; set; }

        public virtual string LoaiFile { get; set; }

        public virtual string MaToKhai { get; set; }

        public virtual string TenToKhai { get; set; }

        public virtual string NodeSign { get; set; }

        public virtual string NodeStart { get; set; }

        /// <summary>
        /// Nothing here keeps IsCloudCa and CloudCa consistent, and CloudCa stays null until it is
        /// set, whatever IsCloudCa holds.
        /// </summary>
        public virtual bool IsCloudCa { get; set; }

        public virtual CloudCa CloudCa { get; set; }
    }
}
