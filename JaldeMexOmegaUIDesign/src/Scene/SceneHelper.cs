/*
 * Adds channels to, and removes them from, the selected scene or central command in a floor-plan
 * designer, and keeps each channel view model's membership and compatibility flags in step with
 * the core link model. CheckAndAddOrRemoveChannelToScene is the central toggle. It removes a
 * channel already in the selected scene, or adds a compatible one, possibly after the user picks a
 * preset. It then recomputes that channel's compatibility and clears the floor's new-scene flags.
 * The template methods choose scene-compatible channels floor by floor and route each one through
 * that toggle without confirmation. When the selected view model has a real Scene, they then write
 * actuator values into it. CheckSceneCompatibility refreshes every channel's flags after the
 * selection changes, and a single static toaster window is created lazily and reused for the
 * no-selection warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.Resources;
using JaldeMex.Omega.UI.Design.Scene.Catalog;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Catalog;
using JaldeMex.Omega.Common.Controls.Toaster;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using JaldeMex.Omega.UI.Design.Parameters;

namespace JaldeMex.Omega.UI.Design.Scene
{
    /// <summary>
    /// Helper for Scene manipulation stuffs
    /// </summary>
    public static class SceneHelper
    {
        /// <summary>
        /// Toaster that indicate that the item can not be add to the selected category because of the scene or group is null
        /// </summary>
        private static ToasterWindow toasterWindow;

        /// <summary>
        /// Add or remove from scene
        /// </summary>
        /// <param name="channel">Channel we drag</param>
        /// <param name="selectedScene">Selected scene</param>
        /// <param name="scenes">Scenes</param>
        /// <param name="selectedFloor">Current floor</param>
        /// <param name="withUserConfirmation">Defines if a user confirmation appears to add or leave the central command</param>
        public static void CheckAndAddOrRemoveChannelToScene(ChannelViewModel channel, SceneViewModel selectedScene, IEnumerable<SceneViewModel> scenes, FloorViewModel selectedFloor, bool withUserConfirmation)
        {
            // A null selection means there is nothing to toggle, so only the toaster warning is
            // shown and no channel flag changes.
            if (selectedScene != null)
            {
                // IsInSelectedScene decides the direction of the toggle, so it must already be
                // accurate, as kept by CheckSceneCompatibility and by this method.
                if (channel.IsInSelectedScene) // Remove channel
                {
                    // The core link member is deleted first, looked up by the channel's function,
                    // so the link model and the view-model Members list below stay consistent.
                    selectedScene.Link.DeleteMember(selectedScene.Link.GetMember(channel.Function));
                    channel.IsInSelectedScene = false;
                    selectedScene.Members.Remove(channel);

                    // Check if the channel is in central command
                    channel.IsInCentralCommand = scenes.Any(s => s.Members.Contains(channel));
                    // Unlike the central-command flag, this counts only entries with a non-null
                    // Scene, so central commands (Scene null) do not keep IsInScene set.
                    channel.IsInScene = scenes.Any(s => s.Scene != null && s.Members.Contains(channel));

                    // Parameters are reset only when leaving a real scene and only for bus
                    // products (Device non-null); load products and central commands keep their
                    // values.
                    if (selectedScene.Scene != null && channel.ParentDevice.Device != null)
                    {
                        ResetChannelParams(channel);
                    }
                }
                else if (channel.IsSceneCompatible) // Add channel
                {
                    // Adding proceeds by default; only the central-command confirmation branch
                    // below can turn it off.
                    bool enableAdding = true;

                    // The preset and compatibility dialogs run only for central commands and only
                    // on interactive calls; the templates pass false and skip straight to
                    // AddChannelToScene.
                    if (selectedScene.Scene == null && withUserConfirmation)
                    {
                        IFunction functionToAdd = channel.Function;

                        // For functions with auto presets, adding is blocked until the user
                        // actually answers the preset chooser.
                        if (LinkDesigner.HasAutoPresets(functionToAdd))
                        {
                            enableAdding = false;

                            ICollection<ChannelTypePreset> presets;

                            // Once the central command already holds a destination, the choice is
                            // narrowed to presets compatible with the existing link; otherwise
                            // every preset of the channel type is offered.
                            if (selectedScene.Members.Any(c => c.Function.Direction == FunctionDirection.Destination))
                            {
                                presets = LinkDesigner.FindCompatiblePresets(selectedScene.Link, functionToAdd).ToList();
                            }
                            else
                            {
                                presets = functionToAdd.Channel.Type.Presets;
                            }

                            // The fallback dialog appears only when no compatible preset was found
                            // (short-circuit). A Yes widens the choice to all presets of the type,
                            // while No leaves the count at zero, so nothing is chosen and adding
                            // stays blocked.
                            if (presets.Count == 0 && ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.NoCompatiblePreset, buttons: DialogButtons.YesNo) == DialogButtonResult.Yes)
                            {
                                presets = functionToAdd.Channel.Type.Presets;
                            }

                            // With no presets at all, enableAdding stays false, so the channel is
                            // not added.
                            if (presets.Count > 0)
                            {
                                // Scene presets are filtered out of the chooser, so a central
                                // command never receives a channel configured with a scene preset.
                                bool? addChannel = LinkHelper.ChoosePreset(presets.Where(c => !c.IsScene), functionToAdd, out ChannelTypePreset selectedPreset);

                                // Any non-null answer from the chooser enables adding, whether
                                // true or false; only a null result keeps it blocked.
                                enableAdding = addChannel.HasValue;

                                // The preset is applied only when one was chosen, so a non-null
                                // answer without a preset adds the channel with its current
                                // settings.
                                if (selectedPreset != null)
                                {
                                    // The processor wraps the function's device, cast to BusDevice
                                    // for bus functions and to PowerDevice otherwise, and the same
                                    // instance is handed to the channel refresh.
                                    ActivationProcessor processor = functionToAdd.FunctionType == FunctionType.Bus ? new ActivationProcessor((BusDevice) functionToAdd.Device) : new ActivationProcessor((PowerDevice) functionToAdd.Device);
                                    BusFunctionDesigner.ApplyPreset(functionToAdd, selectedPreset, processor, true);
                                    // The channel list of the parent product is refreshed because
                                    // applying a preset can change the device's channels; the
                                    // first argument tells it whether this is a power function.
                                    ChannelHelper.TryUpdateChannels(functionToAdd.FunctionType == FunctionType.Power, channel.ParentDevice, processor);
                                }
                            }
                        }
                        else if (selectedScene.Members.Count > 0 && functionToAdd.Direction == FunctionDirection.Destination)
                        {
                            // Every member that is not a destination (sources and bidirectional
                            // channels) counts as a sensor.
                            List<ChannelViewModel> sensors = selectedScene.Members.Where(c => c.Function.Direction != FunctionDirection.Destination).ToList();

                            // The warning appears only if there is at least one sensor and none of
                            // them can be linked to the new destination; with no sensors the
                            // destination is added silently.
                            if (sensors.Count > 0 && !sensors.Any(sensor => functionToAdd.IsLinkable(sensor.Function)))
                            {
                                // Answering Yes adds the destination anyway, even though it cannot
                                // be linked to any sensor.
                                enableAdding = ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.NotCompatibleForCentralCommand, buttons: DialogButtons.YesNo) == DialogButtonResult.Yes;
                            }
                        }
                    }

                    if (enableAdding)
                    {
                        // AddChannelToScene can still refuse the channel when a real scene's
                        // engine rejects its function, so enableAdding alone does not guarantee
                        // membership.
                        AddChannelToScene(selectedScene, channel, selectedFloor);
                    }
                }

                // Compatibility is recomputed after either branch, because adding or removing can
                // change whether the function is already in a scene configuration link.
                channel.IsSceneCompatible = IsChannelSceneCompatible(channel, selectedScene.Link.LinkType);

                // Passing false clears IsInNewScene on every channel of the floor, ending any
                // new-scene highlight after each toggle.
                SceneAnimation(selectedFloor, false);
            }
            else
            {
                // The toaster is created and shown only once and then reused for later warnings
                // for the rest of the process.
                if (toasterWindow == null)
                {
                    toasterWindow = new ToasterWindow();
                    toasterWindow.Show();
                }

                toasterWindow.NewToast(Criticity.Critical, Resources_Design.AddDeviceToScene, Resources_Design.TitleAddDeviceToScene);
            }
        }

        /// <summary>
        /// Add channel to the selected scene channel list 
        /// </summary>
        /// <param name="scene">Selected scene</param>
        /// <param name="channel">channel we drag</param>
        /// <param name="selectedFloor">Current floor</param>
        private static void AddChannelToScene(SceneViewModel scene, ChannelViewModel channel, FloorViewModel selectedFloor)
        {
            // isUpdate marks a bus product (Device non-null); only such products get their
            // functions and links compared before and after the scene preparation below.
            bool isUpdate = false;
            IReadOnlyCollection<IFunction> functionsBefore = null;
            IReadOnlyCollection<Link> linksBefore = null;

            if (channel.ParentDevice.Device != null)
            {
                isUpdate = true;
                // The collections are captured before PrepareForScene, which may alter the
                // device's functions and links, so they can be compared afterwards.
                functionsBefore = channel.ParentDevice.Device.GetFunctions();
                linksBefore = channel.ParentDevice.Device.GetLinks();
            }

            if (scene.Scene != null)
            {
                // Only real scenes prepare the function; central commands add it unchanged.
                KnxSceneEngine.PrepareForScene(channel.Function);
            }

            // Add scene member to the link
            if (scene.Scene == null || SceneDesigner.CreateEngine(scene.Scene).IsValidSceneFunction(channel.Function))
            {
                if (isUpdate)
                {
                    IReadOnlyCollection<Link> linksAfter = channel.ParentDevice.Device.GetLinks();

                    // Only the counts are compared, and only the first link missing by Id is
                    // handled. For example, links {A,B} before and {A} after finds B, and if B is
                    // Modular its view model is removed from the floor.
                    if (linksBefore.Count != linksAfter.Count)
                    {
                        Link desappearedLink = linksBefore.FirstOrDefault(l => !linksAfter.Any(l2 => l2.Id == l.Id));

                        // Links of other types that disappear stay in the floor's Links
                        // collection.
                        if (desappearedLink != null && desappearedLink.LinkType == LinkType.Modular)
                        {
                            // The floor view model is matched to the core link through
                            // CoreLink.Id.
                            LinkViewModel link = selectedFloor.Links.FirstOrDefault(li => li.CoreLink.Id == desappearedLink.Id);
                            if (link != null)
                            {
                                selectedFloor.Links.Remove(link);
                            }
                        }
                    }

                    IReadOnlyCollection<IFunction> functionsAfter = channel.ParentDevice.Device.GetFunctions();

                    // Same approach for functions: one function that vanished by Id has its
                    // channel view model removed from the parent product.
                    if (functionsBefore.Count != functionsAfter.Count)
                    {
                        IFunction desappearedChannel = functionsBefore.FirstOrDefault(l => !functionsAfter.Any(l2 => l2.Id == l.Id));

                        if (desappearedChannel != null)
                        {
                            // The removed entry can be a sibling of the dragged channel. The
                            // template queries copy each product's Channels with ToList, so they
                            // are not affected by this removal.
                            ChannelViewModel chan = channel.ParentDevice.Channels.FirstOrDefault(ch => ch.Id == desappearedChannel.Id);
                            if (chan != null)
                            {
                                channel.ParentDevice.Channels.Remove(chan);
                            }
                        }
                    }

                    // Bus products join the link through their BusFunction wrapped in a
                    // BusLinkMember.
                    scene.Link.AddConnectionMember(new BusLinkMember(channel.BusFunction));
                }
                else if (channel.ParentDevice.Load != null)
                {
                    // Load products join as a PowerLinkMember, with the function itself cast to
                    // PowerDevice.
                    scene.Link.AddConnectionMember(new PowerLinkMember((PowerDevice) channel.Function));
                }

                // The view-model flags and Members list are updated only inside the validity
                // check, so a rejected function leaves the channel's state untouched.
                channel.IsInSelectedScene = true;
                scene.Members.Add(channel);

                // Check if the channel is in central command
                channel.IsInCentralCommand = true;
                // IsInScene becomes true only for a real scene; a central command sets only
                // IsInCentralCommand.
                channel.IsInScene = scene.Scene != null;
            }
        }

        /// <summary>
        /// Check if the channels on catalog are compatible with selected scene
        /// </summary>
        /// <param name="selectedScene">Current selected scene</param>
        /// <param name="scenes">Scenes</param>
        /// <param name="floors">Floors</param>
        /// <param name="sceneCatalog">Scene catalog</param>
        public static void CheckSceneCompatibility(SceneViewModel selectedScene, IEnumerable<SceneViewModel> scenes, IEnumerable<FloorViewModel> floors, SceneCatalogViewModel sceneCatalog)
        {
            // With no selection, the first scene is picked and pushed to the catalog, so the
            // catalog and the flags below refer to the same entry.
            if (selectedScene == null)
            {
                // A null or empty scenes sequence leaves the selection null, and then every
                // channel is marked compatible and not in the selected scene.
                selectedScene = scenes != null ? scenes.FirstOrDefault() : null;

                if (selectedScene != null)
                {
                    sceneCatalog.SelectedCatalogItem = selectedScene;
                }
            }

            foreach (FloorViewModel floor in floors)
            {
                foreach (ProductViewModel device in floor.GetAllProducts())
                {
                    // Bus products are checked channel by channel; load products have only their
                    // first channel checked, so they must have at least one channel or First
                    // throws.
                    if (device.Device != null)
                    {
                        foreach (ChannelViewModel channel in device.Channels)
                        {
                            channel.IsSceneCompatible = selectedScene == null || IsChannelSceneCompatible(channel, selectedScene.Link.LinkType);
                            // Membership is matched by parent product Id and channel Id, and only
                            // against members whose parent is also a bus product, so a load with
                            // the same Ids does not match.
                            channel.IsInSelectedScene = selectedScene?.Members.FirstOrDefault(m => m.ParentDevice.Device != null && m.ParentDevice.Id == device.Id && m.Id == channel.Id) != null;
                        }
                    }
                    else
                    {
                        ChannelViewModel channel = device.Channels.First();
                        channel.IsSceneCompatible = selectedScene == null || IsChannelSceneCompatible(channel, selectedScene.Link.LinkType);
                        // The mirror case for loads: only members whose parent is a load product
                        // can match.
                        channel.IsInSelectedScene = selectedScene?.Members.FirstOrDefault(m => m.ParentDevice.Load != null && m.ParentDevice.Id == device.Id && m.Id == channel.Id) != null;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a channel may join a link of the given type, using the function's
        /// direction, its type's presets, its datapoints and its scene slots.
        /// </summary>
        private static bool IsChannelSceneCompatible(ChannelViewModel channel, LinkType linkType)
        {
            IFunction function = channel.Function;
            // Bidirectional functions, and functions whose type offers a scene preset, are judged
            // the same way for every link type: compatible unless already in a SceneConfiguration
            // link.
            if (function.Direction == FunctionDirection.Bidirectional || function.Channel.Type.Presets.Any(p => p.IsScene))
            {
                return !function.IsInLink(LinkMemberType.SceneConfiguration);
            }

            // Only LinkType.Link needs the detailed checks; every other link type accepts the
            // channel (see the else branch).
            if (linkType == LinkType.Link)
            {
                // The function needs at least one datapoint whose MainCC abbreviation is "SN",
                // otherwise it is rejected at once.
                if (!channel.Function.GetDatapoints().Any(dp => dp.MainCC.Abbrev == "SN"))
                {
                    return false;
                }

                // A bus function with a scene type is accepted unless the scene engine reports too
                // few scene slots.
                if (function is BusFunction && function.Channel.Type.SceneType != SceneType.None)
                {
                    return !KnxSceneEngine.HasTooFewSceneSlots(function);
                }

                // A power device needs a scene value type other than None, and the same slot check
                // applies.
                if (function is PowerDevice && SceneDesigner.GetSceneValueType(function) != SceneValueType.None)
                {
                    return !KnxSceneEngine.HasTooFewSceneSlots(function);
                }
            }
            else
            {
                return true;
            }

            // Reached only for LinkType.Link when the function is neither a bus function with a
            // scene type nor a power device with a scene value type.
            return false;
        }

        /// <summary>
        /// Called when a channel leaves a real scene, to put its parameters back to a preset unless
        /// they hold user scene settings.
        /// </summary>
        private static void ResetChannelParams(ChannelViewModel channel)
        {
            switch (channel.Function.Direction)
            {
                // Destinations are never reset.
                case FunctionDirection.Destination:
                    return;
                // All sensors except KNX ones are parametrable in scenes and so should not be reset in order to keep user settings.
                case FunctionDirection.Source:
                    // Sources that can be set in scenes (power devices with a scene value type, or
                    // bus functions with a scene type) keep their values; other sources fall
                    // through to the reset.
                    if ((channel.Function is PowerDevice && SceneDesigner.GetSceneValueType(channel.Function) != SceneValueType.None) ||
                        (channel.Function is BusFunction && channel.Function.Channel.Type.SceneType != SceneType.None))
                    {
                        return;
                    }

                    break;
            }

            // Reset values to default.
            ChannelTypePreset presetToUse = channel.Function.Channel.Type.Presets.FirstOrDefault(p => p.IsDefault) ?? channel.Function.Channel.Type.Presets.FirstOrDefault();
            // The type's default preset is preferred, then its first preset; if the type has no
            // presets at all, nothing is reset. Bidirectional functions also reach this reset.
            if (presetToUse != null)
            {
                // No ActivationProcessor is passed here, unlike the add path, and the channel list
                // is not refreshed afterwards.
                BusFunctionDesigner.ApplyPreset(channel.Function, presetToUse, null, true);
            }
        }

        /// <summary>
        /// Trigger the scene mode of the building ("Enter" mode)
        /// </summary>
        /// <param name="floors">Floors</param>
        /// <param name="selectedScene">Selected scene</param>
        /// <param name="scenes">Scenes</param>
        public static void ApplyEnterBuildingTemplate(IEnumerable<FloorViewModel> floors, SceneViewModel selectedScene, IEnumerable<SceneViewModel> scenes)
        {
            // Each floor is processed in turn, and each channel is added or removed through the
            // same toggle a drag would use, without user confirmation.
            foreach (FloorViewModel floor in floors)
            {
                // Blind types and FloatValue channels are chosen. The Where clause runs lazily
                // inside the loop, so IsSceneCompatible is read at the time each channel is
                // reached.
                IEnumerable<ChannelViewModel> channelsToAdd = floor.GetAllProducts().SelectMany(c => c.Channels.ToList()).Where(channel =>
                {
                    if (channel.IsSceneCompatible)
                    {
                        SceneValueType sceneType = SceneDesigner.GetSceneValueType(channel.Function);
                        return sceneType == SceneValueType.SlidingBlindAndSlats || sceneType == SceneValueType.SlidingBlind || sceneType == SceneValueType.SlideInvert || sceneType == SceneValueType.FloatValue;
                    }

                    return false;
                });

                // Each iteration may change the selected scene and the floor's view models, which
                // is why each product's Channels list is copied with ToList above.
                foreach (ChannelViewModel channelToAdd in channelsToAdd)
                {
                    // Add channel to scene
                    CheckAndAddOrRemoveChannelToScene(channelToAdd, selectedScene, scenes, floor, false);

                    // Get scene type and set the correct parameter
                    if (selectedScene.Scene != null)
                    {
                        SceneValueType type = SceneDesigner.GetSceneValueType(channelToAdd.Function);

                        if (type == SceneValueType.FloatValue)
                        {
                            // FloatValue channels get "1" at value index 1.
                            SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 1, "1");
                        }
                        else
                        {
                            // Every blind type gets "0" at index 1, and SlidingBlindAndSlats also
                            // gets "0" at index 2.
                            SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 1, "0");

                            if (type == SceneValueType.SlidingBlindAndSlats)
                            {
                                SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 2, "0");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Trigger the scene mode of the building ("Leave" mode)
        /// </summary>
        /// <param name="floors">Floors</param>
        /// <param name="selectedScene">Selected scene</param>
        /// <param name="scenes">Scenes</param>
        public static void ApplyLeaveBuildingTemplate(IEnumerable<FloorViewModel> floors, SceneViewModel selectedScene, IEnumerable<SceneViewModel> scenes)
        {
            foreach (FloorViewModel floor in floors)
            {
                // Every scene-compatible channel is a candidate here; the value-type test below
                // narrows it further.
                IEnumerable<ChannelViewModel> channelsToAdd = floor.GetAllProducts().SelectMany(c => c.Channels.ToList()).Where(c => c.IsSceneCompatible);

                foreach (ChannelViewModel channelToAdd in channelsToAdd)
                {
                    // Get scene type
                    SceneValueType type = SceneDesigner.GetSceneValueType(channelToAdd.Function);

                    // Channels without a scene value type are skipped entirely, neither toggled
                    // nor given values.
                    if (type != SceneValueType.None)
                    {
                        // Add channel to scene 
                        CheckAndAddOrRemoveChannelToScene(channelToAdd, selectedScene, scenes, floor, false);

                        // Set the scene parameter (central commands have no scene to hold values)
                        if (selectedScene.Scene == null)
                        {
                            continue;
                        }

                        if (type == SceneValueType.FloatValue)
                        {
                            // For leaving, FloatValue gets "3", Switch and Dimmer get "0", and all
                            // other value types get "1", with SlidingBlindAndSlats also getting
                            // "100" at index 2.
                            SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 1, "3");
                        }
                        else if (type == SceneValueType.Switch || type == SceneValueType.Dimmer)
                        {
                            SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 1, "0");
                        }
                        else
                        {
                            SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 1, "1");

                            if (type == SceneValueType.SlidingBlindAndSlats)
                            {
                                SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 2, "100");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Trigger the scene mode of the building (light on/off mode)
        /// </summary>
        /// <param name="floors">Floors</param>
        /// <param name="selectedScene">Selected scene</param>
        /// <param name="scenes">Scenes</param>
        /// <param name="isLightOff">True to switch lights off, false to switch them on</param>
        public static void ApplyLightBuildingTemplate(IEnumerable<FloorViewModel> floors, SceneViewModel selectedScene, IEnumerable<SceneViewModel> scenes, bool isLightOff)
        {
            // The building version only repeats the floor logic for each floor, passing that floor
            // so the animation reset and link cleanup apply to it.
            foreach (FloorViewModel floor in floors)
            {
                IEnumerable<ChannelViewModel> channelsToAdd = floor.GetLights();
                SetLightsValue(floor, selectedScene, scenes, isLightOff, channelsToAdd);
            }
        }
        
        /// <summary>
        /// Trigger the scene mode of the floor (light on/off mode)
        /// </summary>
        /// <param name="selectedFloor">Selected floor</param>
        /// <param name="selectedScene">Selected scene</param>
        /// <param name="scenes">Scenes</param>
        /// <param name="isLightOff">True to switch lights off, false to switch them on</param>
        public static void ApplyLightFloorTemplate(FloorViewModel selectedFloor, SceneViewModel selectedScene, IEnumerable<SceneViewModel> scenes, bool isLightOff)
        {
            // Same as the building version, limited to the given floor.
            IEnumerable<ChannelViewModel> channelsToAdd = selectedFloor.GetLights();
            SetLightsValue(selectedFloor, selectedScene, scenes, isLightOff, channelsToAdd);
        }

        /// <summary>
        /// Shared by the building and floor light templates: each light is toggled through the same
        /// add-or-remove path, then given a value in real scenes.
        /// </summary>
        private static void SetLightsValue(FloorViewModel selectedFloor, SceneViewModel selectedScene, IEnumerable<SceneViewModel> scenes, bool isLightOff, IEnumerable<ChannelViewModel> channelsToAdd)
        {
            foreach (ChannelViewModel channelToAdd in channelsToAdd)
            {
                CheckAndAddOrRemoveChannelToScene(channelToAdd, selectedScene, scenes, selectedFloor, false);

                if (selectedScene.Scene != null)
                {
                    SceneValueType sceneType = SceneDesigner.GetSceneValueType(channelToAdd.Function);

                    switch (sceneType)
                    {
                        case SceneValueType.Switch:
                            // Switch lights get "0" when switching off and "1" when switching on,
                            // at value index 1.
                            SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 1, isLightOff ? "0" : "1");
                            break;
                        case SceneValueType.Dimmer:
                            // Dimmers get "0" off and "100" on. Other value types cannot reach
                            // this point because GetLights returns only Switch and Dimmer
                            // channels.
                            SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 1, isLightOff ? "0" : "100");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Trigger the scene mode of the building (blind up/down mode)
        /// </summary>
        /// <param name="floors">Floors</param>
        /// <param name="selectedScene">Selected scene</param>
        /// <param name="scenes">Scenes</param>
        /// <param name="isBlindDown">True to move blinds down, false to move them up</param>
        public static void ApplyBlindBuildingTemplate(IEnumerable<FloorViewModel> floors, SceneViewModel selectedScene, IEnumerable<SceneViewModel> scenes, bool isBlindDown)
        {
            // Each floor is handled separately with its own blind query and floor argument.
            foreach (FloorViewModel floor in floors)
            {
                IEnumerable<ChannelViewModel> channelsToAdd = floor.GetBlinds();
                SetBlindsValue(floor, selectedScene, scenes, isBlindDown, channelsToAdd);
            }
        }
        
        /// <summary>
        /// Trigger the scene mode of the floor (blind up/down mode)
        /// </summary>
        /// <param name="selectedFloor">Selected floor</param>
        /// <param name="selectedScene">Selected scene</param>
        /// <param name="scenes">Scenes</param>
        /// <param name="isBlindDown">True to move blinds down, false to move them up</param>
        public static void ApplyBlindFloorTemplate(FloorViewModel selectedFloor, SceneViewModel selectedScene, IEnumerable<SceneViewModel> scenes, bool isBlindDown)
        {
            // Same as the building version, limited to the given floor.
            IEnumerable<ChannelViewModel> channelsToAdd = selectedFloor.GetBlinds();
            SetBlindsValue(selectedFloor, selectedScene, scenes, isBlindDown, channelsToAdd);
        }

        /// <summary>
        /// Shared by the blind templates: each blind is toggled, then given its position in real
        /// scenes.
        /// </summary>
        private static void SetBlindsValue(FloorViewModel selectedFloor, SceneViewModel selectedScene, IEnumerable<SceneViewModel> scenes, bool isBlindDown, IEnumerable<ChannelViewModel> channelsToAdd)
        {
            foreach (ChannelViewModel channelToAdd in channelsToAdd)
            {
                CheckAndAddOrRemoveChannelToScene(channelToAdd, selectedScene, scenes, selectedFloor, false);

                if (selectedScene.Scene != null)
                {
                    // Value index 1 gets "1" for down and "0" for up, for every blind type
                    // returned by GetBlinds.
                    SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 1, isBlindDown ? "1" : "0");

                    if (SceneDesigner.GetSceneValueType(channelToAdd.Function) == SceneValueType.SlidingBlindAndSlats)
                    {
                        // Only SlidingBlindAndSlats gets index 2: "100" for down, "0" for up.
                        SceneDesigner.SetActuatorValue(selectedScene.Scene, channelToAdd.Function, 2, isBlindDown ? "100" : "0");
                    }
                }
            }
        }

        /// <summary>
        /// Scene animation on add or remove channel from scene
        /// </summary>
        /// <param name="currentFloor">Current active floor</param>
        /// <param name="isNewScene">True if is new scene, false otherwise</param>
        internal static void SceneAnimation(FloorViewModel currentFloor, bool isNewScene)
        {
            // Products are visited at floor level, in zones and in their direct sub-zones; the
            // walk goes only two zone levels deep.
            SetChannelsToNewScene(currentFloor.Products.ToList(), isNewScene);

            foreach (ZoneViewModel zone in currentFloor.Zones)
            {
                SetChannelsToNewScene(zone.Products.ToList(), isNewScene);

                foreach (ZoneViewModel subZone in zone.SubZones)
                {
                    SetChannelsToNewScene(subZone.Products.ToList(), isNewScene);
                }
            }
        }

        /// <summary>
        /// Sets IsInNewScene on every channel of every given product to the same value.
        /// </summary>
        private static void SetChannelsToNewScene(IEnumerable<ProductViewModel> prods, bool isNewScene)
        {
            foreach (ProductViewModel device in prods)
            {
                foreach (ChannelViewModel channel in device.Channels)
                {
                    channel.IsInNewScene = isNewScene;
                }
            }
        }

        /// <summary>
        /// Get lights in selected floor
        /// </summary>
        /// <param name="floor">Floor</param>
        /// <returns>List of lights</returns>
        private static IEnumerable<ChannelViewModel> GetLights(this FloorViewModel floor)
        {
            // The lazy query reads IsSceneCompatible only when enumerated, so flags changed
            // earlier in the same loop affect which later channels are returned.
            return floor.GetAllProducts().SelectMany(c => c.Channels.ToList()).Where(channel =>
            {
                if (channel.IsSceneCompatible)
                {
                    SceneValueType sceneType = SceneDesigner.GetSceneValueType(channel.Function);
                    // Only Dimmer and Switch value types count as lights.
                    return sceneType == SceneValueType.Dimmer || sceneType == SceneValueType.Switch;
                }

                return false;
            });
        }

        /// <summary>
        /// Get blinds in selected floor
        /// </summary>
        /// <param name="floor">Floor</param>
        /// <returns>List of blind channels</returns>
        private static IEnumerable<ChannelViewModel> GetBlinds(this FloorViewModel floor)
        {
            // Lazy in the same way as GetLights, and each product's Channels list is copied with
            // ToList before filtering.
            return floor.GetAllProducts().SelectMany(c => c.Channels.ToList()).Where(channel =>
            {
                if (channel.IsSceneCompatible)
                {
                    SceneValueType sceneType = SceneDesigner.GetSceneValueType(channel.Function);
                    // Blinds are SlidingBlindAndSlats, SlidingBlind and SlideInvert. FloatValue is
                    // not included, unlike in the Enter template.
                    return sceneType == SceneValueType.SlidingBlindAndSlats || sceneType == SceneValueType.SlidingBlind || sceneType == SceneValueType.SlideInvert;
                }

                return false;
            });
        }
    }
}
