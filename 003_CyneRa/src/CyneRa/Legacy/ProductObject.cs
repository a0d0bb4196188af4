namespace CyneRa.Legacy { 
    public struct ProductObject
    {
        /// <summary>
        /// The comments give the short key each field has on upload.
        /// </summary>
        public string messageID, request;//becomes req on upload
        public string additionalID;//used for extra info. currently holds spool number on product update, on stl email update, and design id on 'print design'
        public int dequeueCount;//becomes pub on upload
        public string filename;//becomes fn on upload
        public int userID;//becomes uid on upload
        public float speedQuality,strength;
        public bool useSupports;
        /// <summary>
        /// 0 means the mature printer version and 1 the NANO test version.
        /// </summary>
        public int printerVersion;//0 = mature version, 1 = NANO test version
    }
}
