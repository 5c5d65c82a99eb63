/*
 * Lookup row pairing a numeric HTTP response code with two text descriptions.
 */
namespace ServerMonitoring.Common.Entities.DataModels
{
    public class HttpResponseCodes
    {
        public short ResponseCode { get; set; }
        public string ResponseLib { get; set; }
        public string ResponseEngDesc { get; set; }
    }
}
