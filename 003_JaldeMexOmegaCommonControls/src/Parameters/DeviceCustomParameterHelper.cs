using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Welsaria.Omega.Core.Design;

namespace JaldeMex.Omega.Common.Controls.Parameters
{
    /// <summary>
    /// Custom parameters of a device's items kept in the open installation (blob
    /// "device-custom-parameters"): the room an item is shown in, in place of its own.
    /// </summary>
    public class DeviceCustomParameterHelper
    {
        private const string BlobId = "device-custom-parameters";

        private class CustomParameter
        {
            public string ItemId { get; set; }
            public int GroupId { get; set; }
            public int RoomNb { get; set; }
            public string RoomName { get; set; }
        }

        /// <summary>
        /// The room set for the item of the group; false when none is set.
        /// </summary>
        public bool GetParameter(string itemId, int groupId, out int roomNb, out string roomName)
        {
            byte[] blob = InstallationDesigner.GetInstallation()?.GetBlob(BlobId);
            var parameter = blob == null ? null : JsonConvert.DeserializeObject<List<CustomParameter>>(Encoding.UTF8.GetString(blob))
                .FirstOrDefault(p => p.ItemId == itemId && p.GroupId == groupId);
            roomNb = parameter?.RoomNb ?? 0;
            roomName = parameter?.RoomName;
            return parameter != null;
        }
    }
}
