/*
 * Holds nine strings as a plain data carrier with no logic. Every property is virtual, so a
 * derived class can override any getter or setter.
 */
namespace sollaVel.ZALDEZO
{
    public class ChungTuDinhKem
    {
        public virtual string BaseUrl { get; set; }

        public virtual string Resource { get; set; }

        public virtual string MaToKhai { get; set; }

        public virtual string TenToKhai { get; set; }

        public virtual string Token { get; set; }

        public virtual string DuongDan { get; set; }

        public virtual string MaSoThue { get; set; }

        public virtual string TenCongTy { get; set; }

        public virtual string LoaiFile { get; set; }
    }
}
