namespace Core.SignServer.LibPdf
{
    /// <summary>
    /// Encapsulates the signature information.
    /// </summary>
    public class SignatureInfo
    {
        /// <summary>
        /// The signature reason.
        /// </summary>
        public string reason { get; set; }
        /// <summary>
        /// The signature contact.
        /// </summary>
        public string contact { get; set; }
        /// <summary>
        /// The signature location.
        /// </summary>
        public string location { get; set; }
        /// <summary>
        /// The signature label.
        /// </summary>
        public string signerLabel { get; set; }
        /// <summary>
        /// The signature date label.
        /// </summary>
        public string signDateLabel { get; set; }
        /// <summary>
        /// The page number where to place the signature visualization.
        /// </summary>
        public int pageNum { get; set; }
        /// <summary>
        /// The X position for the signature visualization.
        /// </summary>
        public int visibleX { get; set; }
        /// <summary>
        /// The Y position for the signature visualization.
        /// </summary>
        public int visibleY { get; set; }
        /// <summary>
        /// The width for the signature visualization.
        /// </summary>
        public int visibleWidth { get; set; }
        /// <summary>
        /// The height for the signature visualization.
        /// </summary>
        public int visibleHeight { get; set; }
        
        /// <summary>
        /// Constructor method.
        /// </summary>
        public SignatureInfo()
        {
            // Defaults give a 200 by 50 box with its corner at 0,0, used unless the caller
            // overrides them after construction.
            this.visibleX = 0;
            this.visibleY = 0;
            this.visibleWidth = 200;
            this.visibleHeight = 50;
            // Page defaults to 1, not 0.
            this.pageNum = 1;
            this.reason = "Signed";
            // Location starts empty rather than null, while contact is never set here and stays
            // null.
            this.location = "";
            // Default texts, so a caller that sets none still gets a non-null reason and labels.
            this.signerLabel = "Signed by";
            this.signDateLabel = "Signing date";
        }
    }
}
