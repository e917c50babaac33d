using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using System;
using System.Windows;
using System.Windows.Media;

namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
    /// <summary>
    /// Creates the upper part of the main view, with the icons 
    /// representing the nodes in the link, and the shading rectangles
    /// that come with tooltips that already appear.
    /// </summary>
    public class ProductIconRepresentation : NotifyPropertyChangedBase
    {
        private ImageSource iconSource;
        private int row;
        private int col;
        private int rowSpan;
        private int colSpan;
        private bool isSelected;

        // if the device is selected in the view
        private int shadow;
        // The shadow to be visible for a device in the design room

        private double imageOpacity = 1;
        private double width;
        private double height;

        /// <summary>
        /// Only the normal size is applied in this class. It is set whenever the icon changes.
        /// </summary>
        public const double XSmallWidth = 16;
        public const double XSmallHeight = 16;
        public const double XNormalWidth = 21;
        public const double XNormalHeight = 21;

        private ProductViewModel parentdevice;


        public double Width
        {
            get => width;
            set
            {
                // Comparing bit patterns treats NaN as equal to NaN, so assigning NaN again raises
                // no notification. 0.0 and -0.0 have different bits and do raise a notification.
                // The same rule applies to Height and ImageOpacity.
                if (BitConverter.DoubleToInt64Bits(value) != BitConverter.DoubleToInt64Bits(width))
                {
                    width = value; OnPropertyChanged(nameof(Width));
                }
            }
        }

        public double Height
        {
            get => height;
            set
            {
                if (BitConverter.DoubleToInt64Bits(value) != BitConverter.DoubleToInt64Bits(height))
                {
                    height = value; OnPropertyChanged(nameof(Height));
                }
            }
        }

        public double ImageOpacity
        {
            get => imageOpacity;
            set
            {
                if (BitConverter.DoubleToInt64Bits(value) != BitConverter.DoubleToInt64Bits(imageOpacity))
                {
                    imageOpacity = value; OnPropertyChanged(nameof(ImageOpacity));
                }
            }
        }


        /// <summary>
        /// The Shadow state of the device.
        /// 
        /// It will handle the representation of a device after it has been
        /// selected in the design area. It makes a shaded box surrounding
        /// the device that is proper to the model that was selected.
        /// </summary>
        public int Shadow
        {
            get => shadow;
            set
            {
                // Shadow is a plain int. Any value change raises the notification, and nothing
                // here limits the range.
                if (value != shadow) { shadow = value; OnPropertyChanged(nameof(Shadow)); }
            }
        }

        public ProductViewModel Parentdevice { get => parentdevice; set { if (value != parentdevice) { parentdevice = value; OnPropertyChanged(nameof(Parentdevice)); } } }

        public ImageSource IconSource
        {
            get => iconSource;
            set
            {
                if (value != iconSource)
                {
                    iconSource = value;
                    OnPropertyChanged(nameof(IconSource));
                    // A new icon resets the size to 21 x 21 and overwrites any Width or Height set
                    // before. Assigning the same icon again keeps the current size.
                    this.Width = XNormalWidth;
                    this.Height = XNormalHeight;
                }
            }
        }

        public int Row
        {
            get => row;
            set
            {
                if (value != row) { row = value; OnPropertyChanged(nameof(Row)); }
            }
        }

        public int Col
        {
            get => col;
            set
            {
                if (value != col) { col = value; OnPropertyChanged(nameof(Col)); }
            }
        }

        public int RowSpan
        {
            get => rowSpan;
            set
            {
                if (value != rowSpan) { rowSpan = value; OnPropertyChanged(nameof(RowSpan)); }
            }
        }

        public int ColSpan
        {
            get => colSpan;
            set
            {
                if (value != colSpan) { colSpan = value; OnPropertyChanged(nameof(ColSpan)); }
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value != isSelected) { isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
            }
        }
    }
}
