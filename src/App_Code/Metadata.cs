using System;
using System.Web;
using System.Xml.Serialization;

namespace BuyAppWebService
{
    /// <summary>
    /// XmlRoot fixes the root element name, so renaming this class does not change the XML it reads
    /// or writes.
    /// </summary>
    [Serializable]
    [XmlRoot("Cls_MetaData")]
    public class Cls_MetaData   
    {
        public string UserName;
        public string Password;
        public string UDID;
    }

    [Serializable]
    [XmlRoot("Cls_Result")]
    public class Cls_Result
    {
        /// <summary>
        /// State=0 => means everything is fine
        /// State>0 => means we have a warning issued by the service. A warning means everything is good but we have a problem normaly by user input
        /// State<0 => means error and output is not proper. Somthing has gone wrong
        /// </summary>
        public int State;
        public string ErrMsg;
        public string ErrLog;
    }
}
