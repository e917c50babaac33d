using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Omega.Common.Controls.Parameters
{
    /// <summary>
    /// The rooms given by hand to the objects of a device's widgets (one per function item and
    /// widget group), which the controller's screens show in place of the device's own room.
    /// </summary>
    public class DeviceCustomParameterHelper
    {
        private class RoomChoice
        {
            public int DeviceId;
            public int RoomNb;
            public string RoomName;
        }

        private static readonly Dictionary<(string, int), RoomChoice> Rooms = new Dictionary<(string, int), RoomChoice>();

        /// <summary>
        /// The room chosen for the item's widget group; false when none was chosen.
        /// </summary>
        public bool GetParameter(string itemId, int widgetGroupId, out int roomNb, out string roomName)
        {
            lock (Rooms)
            {
                if (Rooms.TryGetValue((itemId, widgetGroupId), out var choice))
                {
                    roomNb = choice.RoomNb;
                    roomName = choice.RoomName;
                    return true;
                }
            }
            roomNb = 0;
            roomName = null;
            return false;
        }

        /// <summary>
        /// Forgets the rooms chosen for a deleted device's objects.
        /// </summary>
        public void RemoveDevice(int deviceId)
        {
            lock (Rooms)
            {
                foreach (var key in Rooms.Where(r => r.Value.DeviceId == deviceId).Select(r => r.Key).ToList())
                {
                    Rooms.Remove(key);
                }
            }
        }
    }
}
