/*
 * Polls for HID devices on a thread-pool timer and reports the differences between successive
 * scans. Each constructor takes a first snapshot with the same VID/PID filter that later scans
 * use, so devices present before Start are not reported as plugged. Each tick re-enumerates,
 * compares against the stored list using HidDevice path equality, and raises DevicePlugged or
 * DeviceUnplugged once per device. It then replaces the stored list and, when anything changed,
 * raises DevicesChanged with the grouped lists. ListMutex guards the stored list, and HandlerMutex
 * guards reads of the event fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace HidLib
{
    public delegate void HidObserverHandler(object sender, HidEventArgs e);

    public class HidObserver
    {
        #region Constants
        /// <summary>
        /// Start clamps the polling period to this range, in milliseconds.
        /// </summary>
        private const int MIN_INTERVAL = 1000;
        private const int DEFAULT_INTERVAL = 2000;
        private const int MAX_INTERVAL = 60000;
        #endregion

        #region Fields / Properties

        // Class properties
        private object HandlerMutex;
        private object ListMutex;
        /// <summary>
        /// Runs CheckDevices_Thread on the thread pool; a tick can start while an earlier one is
        /// still running.
        /// </summary>
        private Timer ChangesTimer;
        private List<HidDevice> DeviceList;                
        /// <summary>
        /// The period last passed to the timer, after clamping.
        /// </summary>
        private int Interval;

        // Returns a list of all connected devices available to the session
        public List<HidDevice> Available { get { lock(this.ListMutex) { return new List<HidDevice>(this.DeviceList); } } }
        #endregion

        #region Events
        // Sources can add handlers to these events to be notified
        // whenever a device is connected or disconnected        
        public event HidObserverHandler DevicesChanged;
        public event EventHandler DevicePlugged;
        public event EventHandler DeviceUnplugged;
        #endregion

        #region Constructors

        /// <summary>
        /// The Timer(callback) constructor leaves the timer stopped until Start. The initial
        /// enumeration runs synchronously on the constructing thread.
        /// </summary>
        public HidObserver()
        {
            this.HandlerMutex = new object();
            this.ListMutex = new object();
            this.ChangesTimer = new Timer(CheckDevices_Thread);
            this.DeviceList = HidDevice.Enumerate(false);
            this.Interval = DEFAULT_INTERVAL;
            this.VID = 0;
            this.PID = 0;
        }

        public HidObserver(ushort vid)
        {
            this.HandlerMutex = new object();
            this.ListMutex = new object();
            this.ChangesTimer = new Timer(CheckDevices_Thread);
            this.DeviceList = HidDevice.Enumerate(vid, false);
            this.Interval = DEFAULT_INTERVAL;
            this.VID = vid;
            this.PID = 0;
        }

        public HidObserver(ushort vid, ushort pid)
        {
            this.HandlerMutex = new object();
            this.ListMutex = new object();
            this.ChangesTimer = new Timer(CheckDevices_Thread);
            this.DeviceList = HidDevice.Enumerate(vid, pid, false);
            this.Interval = DEFAULT_INTERVAL;
            this.VID = vid;
            this.PID = pid;
        }
        #endregion

        #region Public methods
        // Starts periodic device scans
        public void Start(int interval = DEFAULT_INTERVAL)
        {
            // For example, Start(500) polls every 1000 ms, Start(90000) every 60000 ms, and
            // Start(5000) keeps 5000 ms.
            if(interval < MIN_INTERVAL)
            {
                this.Interval = MIN_INTERVAL;
            }else if(interval > MAX_INTERVAL)
            {
                this.Interval = MAX_INTERVAL;
            }else{ 
                this.Interval = interval;
            }
            // A due time of 0 runs the first scan at once. Calling Start again resets the
            // schedule.
            this.ChangesTimer.Change(0, this.Interval);
        }

        // Stops periodic device scans
        public void Stop()
        {
            // Disables further ticks; a scan already running still finishes and can still raise
            // events.
            this.ChangesTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// 0 means no filter for that field, both in enumeration and in ToString.
        /// </summary>
        public readonly ushort VID;
        public readonly ushort PID;

        public override string ToString()
        {
            // For example, VID 0x4D8 with PID 0 gives "HID Observer VID=04D8".
            return "HID Observer" + (VID > 0?String.Format(" VID={0:X4}", VID):String.Empty) + (PID > 0? String.Format(" PID={0:X4}", PID):String.Empty);
        }

        public override bool Equals(object obj)
        {
            // Uses reference identity, unlike HidDevice, which compares by path.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        #region Events management

        // Fires the DevicesChanged event handler safely
        protected virtual void OnDevicesChanged(List<HidDevice> plugged, List<HidDevice> unplugged, List<HidDevice> access, List<HidDevice> available)
        {
            // Each subscriber gets its own HidEventArgs, but all of them share the same list
            // instances, so changes one subscriber makes to a list are seen by the next.
            HidObserverHandler evt;
            lock(this.HandlerMutex)
            {
                evt = this.DevicesChanged;
            }

            if(evt != null)
            {
                try
                {
                    Delegate[] listeners = evt . GetInvocationList();
                    foreach(var listener in listeners)
                    {
                        try
                        {
                            HidObserverHandler subscriber = listener as HidObserverHandler;
                            if(subscriber != null)
                            {
                                subscriber(this, new HidEventArgs(plugged, unplugged, access, available));
                            }
                        }
                        catch { } // Subscriber failed - notify other subscribers                       
                    }
                }
                catch { } // Enumeration failed - no subscribers, new subscriber, etc.
            }
        }

        // Fires the DevicePlugged event handler safely
        protected virtual void OnDevicePlugged()
        {
            EventHandler evt;
            lock(this.HandlerMutex)
            {
                evt = this.DevicePlugged;
            }

            if(evt != null)
            {
                try
                {
                    Delegate[] listeners = evt . GetInvocationList();
                    foreach(var listener in listeners)
                    {
                        try
                        {
                            EventHandler subscriber = listener as EventHandler;
                            if(subscriber != null)
                            {
                                subscriber(this, new EventArgs());
                            }
                        }
                        catch { } // Subscriber failed - notify other subscribers                       
                    }
                }
                catch { } // Enumeration failed - no subscribers, new subscriber, etc.
            }
        }

        // Fires the DeviceUnplugged event handler safely
        protected virtual void OnDeviceUnplugged()
        {
            EventHandler evt;
            lock(this.HandlerMutex)
            {
                evt = this.DeviceUnplugged;
            }

            if(evt != null)
            {
                try
                {
                    Delegate[] listeners = evt.GetInvocationList();
                    foreach(var listener in listeners)
                    {
                        try
                        {
                            EventHandler subscriber = listener as EventHandler;
                            if(subscriber != null)
                            {
                                subscriber(this, new EventArgs());
                            }
                        }
                        catch { } // Subscriber failed - notify other subscribers                       
                    }
                }
                catch { } // Enumeration failed - no subscribers, new subscriber, etc.
            }
        }
        #endregion

        #region Thread methods

        // Scans previous state list against a new device list
        private void CheckDevices_Thread(object state)
        {
            // Scan for connected devices            
            try
            {
                List<HidDevice> plugged = new List<HidDevice>();
                List<HidDevice> unplugged = new List<HidDevice>();
                List<HidDevice> changed = new List<HidDevice>();
                // Enumeration runs outside the lock, so slow device I/O does not block readers of
                // Available.
                List<HidDevice> list = HidDevice.Enumerate(this.VID, this.PID, false);

                // Ticks that overlap are serialized here, so the diff and the list swap happen as
                // one step.
                lock(this.ListMutex)
                {                                        
                    foreach(var new_device in list)
                    {
                        // Contains relies on HidDevice.Equals, so a device counts as known when an
                        // entry with the same path exists.
                        if(!this.DeviceList.Contains(new_device))
                        {
                            // New device was connected
                            plugged.Add(new_device);
                            // Raised inside the lock, once per new device, and without saying
                            // which device it was.
                            OnDevicePlugged();
                        }else{
                            foreach(var old_device in this.DeviceList){
                                // A known device goes into the changed list only when its probed
                                // read or write access differs from the stored entry.
                                if(old_device.Equals(new_device)){
                                    // Already know about this device                                    
                                    if(old_device.CanRead == new_device.CanRead && old_device.CanWrite == new_device.CanWrite){
                                        break;
                                    }
                                    changed.Add(new_device);
                                    break;
                                }
                            }
                        }
                    }

                    foreach(var old_device in this.DeviceList)
                    {
                        // A stored device whose path is missing from the new scan counts as
                        // unplugged.
                        if(!list.Contains(old_device))
                        {
                            // Device was disconnected
                            unplugged.Add(old_device);
                            OnDeviceUnplugged();
                        }
                    }

                    // Update device list                 
                    this.DeviceList.Clear();
                    // DeviceList gets its own copy, so the scan list passed on as Available is not
                    // the stored list.
                    this.DeviceList = new List<HidDevice>(list);
                }

                // If devices were plugged/unplugged/changed, notify subscribers          
                if(plugged.Count > 0 || unplugged.Count > 0 || changed.Count > 0)
                {
                    // Raised outside the lock and only when at least one list is non-empty.
                    OnDevicesChanged(plugged, unplugged, changed, list);
                }
            }
            catch { }
        }
        #endregion
    }
}
