/*
 * Merges a floor, room and widget tree read from a device with one held by the app, matching
 * entries at each level by their "ecid" additional property, compared as strings. Matched device
 * entries stay in the result but take the app's title and merged children. Device entries whose
 * ecid the app lacks are dropped, and entries without an ecid are kept from both sides. App-only
 * entries are appended after the device ones. The three overloads repeat one algorithm: floors
 * recurse into rooms, and rooms into widgets.
 */
using System.Collections.Generic;
using System.Linq;
using NSwag;

namespace JaldeMex.Omega.UI.Commissioning.CommissionHelpers
{
    public static class TouchConfigHelper
    {
        /// <summary>
        /// Device floors are changed in place and reused, so the caller's device objects change
        /// too. Example: device A(ecid 1), B(ecid 2), C(no ecid) and app A'(ecid 1), D(ecid 3) give
        /// A carrying A''s title, then C, then D; B is dropped.
        /// </summary>
        public static List<Floors> Update(ICollection<Floors> device, ICollection<Floors> app)
        {
            var floors = new List<Floors>();

            foreach (var deviceFloor in device)
            {
                if (deviceFloor.AdditionalProperties
                    .ContainsKey("ecid"))
                {
                    // Only the first app floor with an equal ecid is used, and ToString makes the
                    // comparison textual.
                    var appFloor = app.FirstOrDefault(f =>
                        f.AdditionalProperties.ContainsKey("ecid") &&
                        f.AdditionalProperties["ecid"].ToString() ==
                        deviceFloor.AdditionalProperties["ecid"].ToString());
                    // A device floor whose ecid the app does not know falls through here and is
                    // left out.
                    if (appFloor != null)
                    {
                        deviceFloor.Title = appFloor.Title;
                        deviceFloor.Rooms = Update(deviceFloor.Rooms, appFloor.Rooms);
                        floors.Add(deviceFloor);
                    }
                }
                else
                {
                    floors.Add(deviceFloor);
                }
            }

            foreach (var appFloor in app)
            {
                // Checking the growing result, not the device list, also skips a second app floor
                // whose ecid was just appended.
                if (!appFloor.AdditionalProperties.ContainsKey("ecid") || !floors.Exists(f =>
                    f.AdditionalProperties.ContainsKey("ecid") &&
                    f.AdditionalProperties["ecid"].ToString() ==
                    appFloor.AdditionalProperties["ecid"].ToString() ))
                {
                    floors.Add(appFloor);
                }
            }

            return floors;
        }

        private static List<Rooms> Update(ICollection<Rooms> device, ICollection<Rooms> app)
        {
            var rooms = new List<Rooms>();

            foreach (var deviceRoom in device)
            {
                if (deviceRoom.AdditionalProperties.ContainsKey("ecid"))
                {
                    var appRoom = app.FirstOrDefault(f =>
                        f.AdditionalProperties.ContainsKey("ecid") &&
                        f.AdditionalProperties["ecid"].ToString() ==
                        deviceRoom.AdditionalProperties["ecid"].ToString());
                    if (appRoom != null)
                    {
                        deviceRoom.Title = appRoom.Title;
                        // Rooms merge their widgets just as floors merge their rooms.
                        deviceRoom.Widgets = Update(deviceRoom.Widgets, appRoom.Widgets);
                        rooms.Add(deviceRoom);
                    }
                }
                else
                {
                    rooms.Add(deviceRoom);
                }
            }

            foreach (var appRoom in app)
            {
                if (!appRoom.AdditionalProperties.ContainsKey("ecid") || !rooms.Exists(f =>
                    f.AdditionalProperties.ContainsKey("ecid") &&
                    f.AdditionalProperties["ecid"].ToString() ==
                    appRoom.AdditionalProperties["ecid"].ToString()))
                {
                    rooms.Add(appRoom);
                }
            }

            return rooms;
        }

        /// <summary>
        /// Widgets are the leaf level: a matched device widget only takes the app title.
        /// </summary>
        private static List<Widgets> Update(ICollection<Widgets> device, ICollection<Widgets> app)
        {
            var widgets = new List<Widgets>();

            foreach (var deviceWidget in device)
            {
                if (deviceWidget.AdditionalProperties.ContainsKey("ecid"))
                {
                    var appWidget = app.FirstOrDefault(f =>
                        f.AdditionalProperties.ContainsKey("ecid") &&
                        f.AdditionalProperties["ecid"].ToString() ==
                        deviceWidget.AdditionalProperties["ecid"].ToString());
                    if (appWidget != null)
                    {
                        deviceWidget.Title = appWidget.Title;
                        widgets.Add(deviceWidget);
                    }
                }
                else
                {
                    widgets.Add(deviceWidget);
                }
            }

            foreach (var appWidget in app)
            {
                if (!appWidget.AdditionalProperties.ContainsKey("ecid") || !widgets.Exists(f =>
                    f.AdditionalProperties.ContainsKey("ecid") &&
                    f.AdditionalProperties["ecid"].ToString() ==
                    appWidget.AdditionalProperties["ecid"].ToString()))
                {
                    widgets.Add(appWidget);
                }
            }

            return widgets;
        }
    }
}
