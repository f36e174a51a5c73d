namespace Core.SignServer.Dto
{
    /// <summary>
    /// Messages of the replies sent to the portal's pages.
    /// </summary>
    public class ErrorMsg
    {
        public const string badMessage = "Sai định dạng thông điệp";
        public const string Notification = "Thông báo";
        public const string SelectCert = "Chọn chứng thư số";
        public const string SelectCertErr = "Không chọn chứng thư số hoặc không tìm thấy chứng thư số";
        public const string ShowInfor = "Có lỗi phát sinh: ";
        public const string HighSecUnauthorized = "Chưa nhập mã PIN hoặc mã PIN không đúng";
        public const string CommonSignErr = "Có lỗi khi ký: ";
        public const string SignErr = "Có lỗi khi ký tệp";
        public const string SignError = "Có lỗi khi ký dữ liệu";
        public const string SignedFile = "Không ký được tệp đính kèm";
        public const string SignedFileDataNull = "Không nhận được dữ liệu ký";
        public const string OfficeErr = "Không ký được tệp Office";
        public const string GetContentErr = "Không lấy được nội dung tệp";
        public const string FileNotExits = "Tệp không tồn tại";
        public const string InitMsgErr = "Không lấy được dữ liệu tờ khai";
        public const string ServerErr = "Có lỗi khi kết nối máy chủ";
        public const string RequestCrediantialsNull = "Không lấy được thông tin chứng thư số Cloud CA";
        public const string IsNotCloudCa = "Tờ khai không ký bằng Cloud CA";
    }

    /// <summary>
    /// Result codes of the replies sent to the portal's pages.
    /// </summary>
    public class ErrorCode
    {
        public const string NoError = "0";
        public const string badMessage = "100";
        public const string CommonErr = "101";
        public const string HighSecUnauthorized = "102";
        public const string ServerError = "103";
        public const string SignedFileDataNull = "104";
        public const string ErrorSignFile = "105";
    }

    /// <summary>
    /// Framing of a reply: {"nonce":"…","result":"…", body}.
    /// </summary>
    public class StreamOut
    {
        public const string StreamOutHeaderMsg = "{\"nonce\":\"";
        public const string StreamOutContentMsg = "\",\"result\":\"";
        public const string StreamOutInfoMsg = "\",";
        public const string StreamOutResultMsg = "\",\"message\":";
        public const string StreamOutEndMsg = "}";
    }

    /// <summary>
    /// Tags of the items of a message array.
    /// </summary>
    public class SignDataType
    {
        public const string XmlToKhai = "XML";
        public const string PdfToKhai = "PDF";
        public const string OfficeToKhai = "OFFICE";
        public const string XmlToKhaiThongTinToChuc = "TOCHUC";
        public const string CloudCaToKhai = "CLOUDCA";
    }

    public class ZaldezoPortal
    {
        public const string ws2 = "ws2";
    }
}
