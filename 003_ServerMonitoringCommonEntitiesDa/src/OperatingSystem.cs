/*
 * Operating system lookup entry with an id and a label; inside this namespace it hides
 * System.OperatingSystem.
 */
using System;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public class OperatingSystem
    {
        public int Id { get; set; }
        public string Label { get; set; }
    }
}
