/*
 * One usage sample for a named disk on a server at a given time; Usage is a byte, so it holds 0
 * through 255.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public class DiskUsage
    {
        public long Id { get; set; }
        public short ServerId { get; set; }
        public DateTime Date { get; set; }
        public string DiskName { get; set; }
        public byte Usage { get; set; }
    }
}
