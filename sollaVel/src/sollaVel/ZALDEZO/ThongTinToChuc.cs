/*
 * Holds nineteen string properties and no logic. Every value is kept as raw text, and nothing here
 * validates or converts it.
 */
namespace sollaVel.ZALDEZO
{
    public class ThongTinToChuc
    {
        /// <summary>
        /// The lowercase snake_case names are part of this type's shape. A serializer that uses
        /// property names as keys would emit them unchanged, so renaming one changes that output.
        /// </summary>
        public string ten_to_chuc { get; set; }

        public string ma_don_vi { get; set; }

        public string loai_doi_tuong { get; set; }

        public string tax_code { get; set; }

        public string ten_nguoi_ky { get; set; }

        public string dien_thoai { get; set; }

        public string ngay_lap { get; set; }

        public string so_luong_file { get; set; }

        public string ma_cqql { get; set; }

        public string ma_thu_tuc { get; set; }

        public string ten_thu_tuc { get; set; }

        public string ky_ke_khai { get; set; }

        public string key { get; set; }

        public string node_ky { get; set; }

        public string node_start { get; set; }

        public string to_chuc_id { get; set; }

        public string email { get; set; }

        public string username { get; set; }

        public string password { get; set; }
    }
}
