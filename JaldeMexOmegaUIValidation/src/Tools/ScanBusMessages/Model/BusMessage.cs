/*
 * Holds the fields of one bus message as display strings for binding. Every setter stores the
 * value and then calls the inherited OnPropertyChanged. This happens on every assignment, even
 * when the value is unchanged, so bound views refresh whenever a field is set.
 */
using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.UI.Validation.Tools.ScanBusMessages.Model
{
    public class BusMessage : NotifyPropertyChangedBase
    {
        /// <summary>
        /// All fields, times and addresses included, are kept as already formatted strings; nothing
        /// is parsed or validated here, and null is accepted.
        /// </summary>
        private string receivedTime;
        private string priority;
        private string sourceAddress;
        private string service;
        private string destinationAddress;
        private string destinationName;
        private string type;
        private string info;
        private string sourceName;

        /// <summary>
        /// Source and destination each come as an address plus a separate name, and each is set
        /// independently.
        /// </summary>
        public string SourceAddress
        {
            get { return sourceAddress; }
            set
            {
                sourceAddress = value;
                OnPropertyChanged();
            }
        }

        public string Priority
        {
            get { return priority; }
            set
            {
                priority = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Because it is a string, the received time sorts and compares as text, not as a time
        /// value.
        /// </summary>
        public string ReceivedTime
        {
            get { return receivedTime; }
            set
            {
                receivedTime = value;
                OnPropertyChanged();
            }
        }

        public string Service
        {
            get { return service; }
            set
            {
                service = value;
                OnPropertyChanged();
            }
        }

        public string DestinationAddress
        {
            get { return destinationAddress; }
            set
            {
                destinationAddress = value;
                OnPropertyChanged();
            }
        }

        public string DestinationName
        {
            get { return destinationName; }
            set
            {
                destinationName = value;
                OnPropertyChanged();
            }
        }

        public string Type
        {
            get { return type; }
            set
            {
                type = value;
                OnPropertyChanged();
            }
        }

        public string Info
        {
            get { return info; }
            set
            {
                info = value;
                OnPropertyChanged();
            }
        }

        public string SourceName
        {
            get { return sourceName; }
            set
            {
                // The store comes before the notification, so listeners that read SourceName see
                // the new value.
                sourceName = value; 
                OnPropertyChanged();
            }
        }
    }
}
