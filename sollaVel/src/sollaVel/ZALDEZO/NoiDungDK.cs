using System.Collections.Generic;
using System.Xml.Serialization;

namespace sollaVel.ZALDEZO
{
    /// <summary>
    /// A file of a dossier: the dossier's array items are named "FileToKhai".
    /// </summary>
    public class FileToKhai : BaoHiemDienTuThongTinHoSoFileToKhai
    {
    }

    /// <summary>
    /// Content of the first labour registration (DKLD) dossier.
    /// </summary>
    public class NoiDungDK
    {
        public string TenCoQuan { get; set; }

        public string MaCoQuan { get; set; }

        public string LoaiDoiTuong { get; set; }

        public string TenDoiTuong { get; set; }

        public string MaSoThue { get; set; }

        public string MaSoBHXH { get; set; }

        public string DienThoai { get; set; }

        public string Email { get; set; }

        public string NguoiLienHe { get; set; }

        public string DiaChi { get; set; }

        public string DiaChiLienHe { get; set; }

        public string DienThoaiLienHe { get; set; }

        public string NgayLap { get; set; }

        public string NgayDangKy { get; set; }

        public string MaZaldeZo { get; set; }

        public string TenZaldeZo { get; set; }

        public string PTNhanKetQua { get; set; }

        [XmlArrayItem("FileToKhai", IsNullable = false)]
        public List<FileToKhai> ToKhais { get; set; }

        public NoiDungDK()
        {
            this.ToKhais = new List<FileToKhai>();
        }
    }

    /// <summary>
    /// The page's DKLD input: the dossier's content, where to sign it and the transaction text.
    /// </summary>
    public class NoiDungDKLD : NoiDungDK
    {
        public string node_ky { get; set; }

        public string node_start { get; set; }

        public string noidung { get; set; }
    }

    public class CloudCa
    {
        public string credentialID { get; set; }

        public string token { get; set; }
    }
}
