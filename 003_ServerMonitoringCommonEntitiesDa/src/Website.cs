/*
 * Describes a website by URL and name, with a nullable last request time and a certificate and
 * password both held as strings.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public partial class Website
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
        public Nullable<DateTime> LastRequest { get; set; }
        public string Certificate { get; set; }
        public string CertificatePassword { get; set; }
    }
}
