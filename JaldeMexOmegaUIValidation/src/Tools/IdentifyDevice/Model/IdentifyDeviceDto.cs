/*
 * Holds the outcome of one device identification run (the selected tool, the project name, one
 * device, the scanned line and two BusDevice lists), plus a non-generic comparer that sorts
 * BusDevice items by their parsed LastTimestamp, newest first.
 */
using JaldeMex.Omega.UI.Validation.Model;

using System;
using System.Collections;
using System.Collections.Generic;


namespace JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice.Model
{
    public class IdentifyDeviceDto
    {
        public DiagnosticToolType SelectedTool { get; set; }
        public string ProjectName { get; set; }
        public BusDevice IndividualDevice { get; set; }
        public string LineScanned { get; set; }
        public List<BusDevice> ProgMoDevices { get; set; }
        public List<BusDevice> BusMessagesDevices { get; set; }
    }
    /// <summary>
    /// Orders BusDevice items newest first by LastTimestamp.
    /// </summary>
    public class SortBusDevicesByTimestamp : IComparer
    {
        public int Compare(object x, object y)
        {
            // A null item also fails the type test, so it throws ArgumentException.
            if (!(x is BusDevice) || !(y is BusDevice))
            {
                throw new ArgumentException("SortBusDevices can only sort BusDevice objects.");
            }
            // Parsed with the current culture; an unparseable timestamp throws FormatException.
            DateTime xDate = DateTime.Parse(((BusDevice)x).LastTimestamp);
            DateTime yDate = DateTime.Parse(((BusDevice)y).LastTimestamp);

            // Comparing y to x reverses the order, so 10:00 sorts before 09:00.
            return yDate.CompareTo(xDate);
        }
    }
}
