/*
 * Entity class pairing request and response strings, each with its own nullable date, under a long
 * ID and a Type string.
 */
namespace Talberex.Int
{
    using System;
    
    public partial class tblH_API_Log
    {
        public long ID { get; set; }
        public string Type { get; set; }
        public string Request { get; set; }
        public Nullable<System.DateTime> RequestDate { get; set; }
        public string Response { get; set; }
        public Nullable<System.DateTime> ResponseDate { get; set; }
    }
}
