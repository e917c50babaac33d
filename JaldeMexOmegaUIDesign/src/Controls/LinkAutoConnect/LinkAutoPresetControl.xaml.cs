/*
 * Modal picker for choosing a channel-type preset for one device channel, closed with apply, skip
 * or cancel. The host supplies the presets and CloseModal; Result, Skipped and SelectedPreset hold
 * the outcome for the host to read.
 */
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Library.Catalog;
using JaldeMex.Omega.Common.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace JaldeMex.Omega.UI.Design.Controls.LinkAutoConnect
{
    /// <summary>
    /// Interaction logic for LinkAutoPresetControl.xaml
    /// </summary>
    public partial class LinkAutoPresetControl : UserControl
    {
        public List<TypePreset> Presets { get; set; }
        public TypePreset SelectedPreset { get; set; }
        public string DeviceName { get; set; }
        public string ChannelName { get; set; }
        public Action CloseModal { get; set; }
        public bool Skipped { get; set; }
        public DialogButtonResult Result { get; set; }


        public LinkAutoPresetControl(IEnumerable<ChannelTypePreset> presets, ChannelTypePreset current, string deviceName, string channelName)
        {
            Presets = presets.Select(p => new TypePreset(p)).ToList();

            // Preselects the preset whose Id matches current; with no current or no match it falls
            // back to the first, and an empty list leaves it null.
            SelectedPreset = ((current != null) ? Presets.FirstOrDefault(p => p.ChannelTypePreset.Id == current.Id) : null) ?? Presets.FirstOrDefault();
            DeviceName = deviceName;
            ChannelName = channelName;

            // These properties raise no change notifications, so they are filled before
            // InitializeComponent creates the bindings.
            InitializeComponent();
        }

        private void ButtonApplyOnClick(object sender, RoutedEventArgs e)
        {
            Result = DialogButtonResult.OK;
            // CloseModal must be assigned before any button is clicked, or this call throws
            // NullReferenceException.
            CloseModal();            
        }

        private void ButtonSkipOnClick(object sender, RoutedEventArgs e)
        {
            // Skip and Cancel both report Cancel; only Skipped tells them apart.
            Skipped = true;
            Result = DialogButtonResult.Cancel;
            CloseModal();
        }

        private void ButtonCancelOnClick(object sender, RoutedEventArgs e)
        {
            Result = DialogButtonResult.Cancel;
            CloseModal();
        }


    }

    /// <summary>
    /// Pairs a preset with its localized label for display.
    /// </summary>
    public class TypePreset
    {
        public ChannelTypePreset ChannelTypePreset { get; set; }
        public string Label { get; set; }

        public TypePreset(ChannelTypePreset typePreset)
        {
            ChannelTypePreset = typePreset;
            Label=LocalizationManager.Label(typePreset);
        }
    }
}
