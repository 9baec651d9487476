namespace prileVex.Helper
{
    //菜单 返回json格式
    [System.Runtime.Serialization.DataContract]
    public class MenuHtm
    {
        [System.Runtime.Serialization.DataMember]
        public string menuIcon;
        [System.Runtime.Serialization.DataMember]
        public string menuText;
        [System.Runtime.Serialization.DataMember]
        public string menuModel;

        /// <summary>
        /// Empty strings, not nulls, so a default menu serializes every member with a value.
        /// </summary>
        public MenuHtm()
        {
            menuIcon ="";
           menuText="";
           menuModel ="";
        }
        public MenuHtm(string menuicon,string menutext,string menumodel)
        {
            menuIcon = menuicon;
            menuText = menutext;
            menuModel = menumodel;
        }
        /// <summary>
        /// Field values go between the quotes exactly as they are, and a null field becomes an
        /// empty string when concatenated.
        /// </summary>
        public string toJsonString()
        {
            string sjson = "{\"menuIcon\":\"" + menuIcon + "\","
                + "\"menuText\":\"" + menuText + "\","
                + "\"menuModel\":\"" + menuModel + "\"}";
            return sjson;
        }

    }


}
