/*
 * Defines the shape of an XML document for the XmlSerializer: NoiDung is the root and holds three
 * sections, unit details, record details and a list of attached files. Element names come from the
 * property names, since no element name is set; the one exception is the list items, which are
 * named FileToKhai. The constructors create every nested object and the list up front, so callers
 * can fill fields without null checks.
 */
namespace sollaVel.ZALDEZO
{
    public class NoiDung
    {
        public BaoHiemDienTuThongTinZALDEZO ThongTinZALDEZO { get; set; }

        public BaoHiemDienTuThongTinDonVi ThongTinDonVi { get; set; }

        public BaoHiemDienTuThongTinHoSo ThongTinHoSo { get; set; }

        public string id { get; set; }

        /// <summary>
        /// Creating all three sections here means a NoiDung serialized with no other setup still
        /// writes each section element. On deserialization, any section missing from the XML keeps
        /// this empty instance rather than becoming null.
        /// </summary>
        public NoiDung()
        {
            this.ThongTinZALDEZO = new BaoHiemDienTuThongTinZALDEZO();
            this.ThongTinDonVi = new BaoHiemDienTuThongTinDonVi();
            this.ThongTinHoSo = new BaoHiemDienTuThongTinHoSo();
        }
    }

    public class BaoHiemDienTuThongTinZALDEZO
    {
        /// <summary>
        /// With IsNullable true, a null MaZALDEZO is still written, as an element marked xsi:nil,
        /// so the element is always present.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string MaZALDEZO { get; set; }

        /// <summary>
        /// With IsNullable false, a null value omits the element entirely instead of writing a nil
        /// marker.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string TenZALDEZO { get; set; }

        public BaoHiemDienTuThongTinZALDEZO()
        {
        }
    }

    public class BaoHiemDienTuThongTinDonVi
    {
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string TenDoiTuong { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string MaSoBHXH { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string LoaiDoiTuong { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string MaSoThue { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string NguoiKy { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string DienThoai { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string CoQuanQuanLy { get; set; }

        public BaoHiemDienTuThongTinDonVi()
        {
        }
    }

    public class BaoHiemDienTuThongTinHoSo
    {
        /// <summary>
        /// Once one member has an Order, the XmlSerializer needs an Order on every serialized
        /// member of this class. Only the relative order counts, so the jump from 5 to 11 still
        /// places ToKhais last.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public string TenThuTuc { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public string MaThuTuc { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public string KyKeKhai { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public string NgayLap { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
        public string SoLuongFile { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 5)]
        public string QuyTrinhISO { get; set; }

        /// <summary>
        /// Items go inside a wrapper element named ToKhais, and each item is written as FileToKhai.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute(Order = 11)]
        [System.Xml.Serialization.XmlArrayItemAttribute("FileToKhai", IsNullable = false)]
        public System.Collections.Generic.List<BaoHiemDienTuThongTinHoSoFileToKhai> ToKhais { get; set; }

        public BaoHiemDienTuThongTinHoSo()
        {
            // The list starts empty but not null, so callers can add files right away.
            this.ToKhais = new System.Collections.Generic.List<BaoHiemDienTuThongTinHoSoFileToKhai>();
        }
    }

    public class BaoHiemDienTuThongTinHoSoFileToKhai
    {
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string MaToKhai { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string MoTaToKhai { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string TenFile { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string LoaiFile { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string DoDaiFile { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = false)]
        public string NoiDungFile { get; set; }

        public BaoHiemDienTuThongTinHoSoFileToKhai()
        {
        }
    }
}
