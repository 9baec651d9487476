namespace prileVex.Helper
{
    public class Message
    {
        public int blen;//body长度   
        public int ilen;//iden长度
        public string iden;//iden
        public byte[] body;//body

        /// <summary>
        /// body starts as a 5-byte array and blen as 0, so body.Length does not give the body
        /// length.
        /// </summary>
        public Message()
        {
            blen = 0;

            ilen = 0;

            iden = "";

            body = new byte[5];

        }
    }
}
