/*
 * Carries one observer scan to DevicesChanged subscribers: devices newly seen, devices gone,
 * devices seen with changed access, and every device found.
 */
using System;
using System.Collections.Generic;

namespace HidLib
{
    public class HidEventArgs : EventArgs
    {
        public readonly List<HidDevice> Plugged;
        public readonly List<HidDevice> Unplugged;
        public readonly List<HidDevice> AccessChanged;
        public readonly List<HidDevice> Available;

        /// <summary>
        /// The lists are stored as given, without copying.
        /// </summary>
        internal HidEventArgs(List<HidDevice> plugged, List<HidDevice> unplugged, List<HidDevice> access, List<HidDevice> available ){
            this.Plugged = plugged;
            this.Unplugged = unplugged;
            this.AccessChanged = access;
            this.Available = available;
        }
    }
}
