/*
 * Holds the controller's time zone as a bindable property that starts at GMT936 and notifies only
 * when the value actually changes. It also lists every value of the time zone enum.
 */
using JaldeMex.Omega.Common.Toolkit;
using NSwag;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Omega.Services.Controllers
{
    public class DateTimeConfiguration : NotifyPropertyChangedBase
    {
        private DeviceDateTimeTimezone zone;

        public DeviceDateTimeTimezone Zone
        {
            get { return zone; }
            set { if (zone != value) { zone = value; OnPropertyChanged("Zone"); } }
        }

        public DateTimeConfiguration()
        {
            this.zone = DeviceDateTimeTimezone.GMT936;
        }

        public static IEnumerable<DeviceDateTimeTimezone> GetAllZones()
        {
            return System.Enum.GetValues(typeof(DeviceDateTimeTimezone)).Cast<DeviceDateTimeTimezone>();
        }
    }
}
