/*
 * Holds one record as a flat set of public read-write properties, with no logic or validation;
 * callers fill and read the fields directly.
 */
namespace sollaVel.ZALDEZO
{
    public class FileHSo
    {
        /// <summary>
        /// Sets nothing, so every string property starts as null and so_luong_file starts at 0.
        /// </summary>
        public FileHSo()
        {
        }

        public string id { get; set; }
        public string so_ho_so { get; set; }
        public string so_ho_so_bs { get; set; }
        public string ma_quy_trinh { get; set; }
        public string ten_quy_trinh { get; set; }
        public string ky_ke_khai { get; set; }
        public string phuong_an { get; set; }
        /// <summary>
        /// The only int property, so it defaults to 0 and cannot tell unset apart from an assigned
        /// zero.
        /// </summary>
        public int so_luong_file { get; set; }
        public string ten_file_ho_so { get; set; }
        public string ma_giao_dich { get; set; }
        public string user_name { get; set; }
        public string ma_don_vi { get; set; }
        public string ma_so_thue { get; set; }
        public string ma_co_quan_ql { get; set; }
        public string to_chuc_id { get; set; }
        public string ten_to_chuc { get; set; }
        /// <summary>
        /// Thời gian gửi hồ sơ tờ ZALDEZO
        /// </summary>
        public string thoi_gian_gui_zaldezo { get; set; }
        public string ma_loi { get; set; }
        public string ten_loi { get; set; }
        public string duong_dan_file_nop { get; set; }
        public string duong_dan_file_ket_qua_gd { get; set; }
        /// <summary>
        /// da_ky and da_gui are strings, not bools, so any text is accepted and callers interpret
        /// it.
        /// </summary>
        public string da_ky { get; set; }
        public string da_gui { get; set; }
        public string thoi_gian_gui_bhxh { get; set; }
        public string so_lan_gui { get; set; }
        public string loai_file { get; set; }
        public string email_nkk { get; set; }
        /// <summary>
        /// The five add_info properties are string slots whose meaning this class does not fix.
        /// </summary>
        public string add_info_1 { get; set; }
        public string add_info_2 { get; set; }
        public string add_info_3 { get; set; }
        public string add_info_4 { get; set; }
        public string add_info_5 { get; set; }
    }
}
