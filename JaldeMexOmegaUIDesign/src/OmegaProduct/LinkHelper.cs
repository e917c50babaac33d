/*
 * Decides whether a drag between two channels, or from a channel to a link node, may create or
 * extend a link, and then applies the result to both the floor view models and the core model
 * through LinkDesigner. AddOrUpdateLink is the main entry point. It first runs AutoPresetWork,
 * which may apply a channel-type preset or ask the user to choose one. It then calls
 * CheckLinkCreation, which sets EffectiveDirection on bidirectional channels and returns a
 * LinkCreationStatus. The status is dispatched to CreateLink, CreateMultifloorLink, AddMemberLink
 * or AddMemberLinkToNode, and every handled branch ends in a shared tail that may publish a
 * selection message. Shared state lives on the arguments: FloorViewModel.SelectedLink, each
 * floor's Links collection, and channel flags such as IsCompatible, which
 * CheckLinkMemberCompatibility writes and CheckLinkBetweenProducts later reads. InitializeLinks
 * builds the link view models from the core domain so the floors can display existing links.
 */
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.UI.Design.Controls.LinkAutoConnect;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.Resources;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.UI.Design.Parameters;

namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
    /// <summary>
    /// Holds no fields of its own. Every method works on the view models and core objects passed to
    /// it, plus the application's main window for dialogs and the shared event aggregator.
    /// </summary>
    public static class LinkHelper
    {



        /// <summary>
        /// Is linkable already checked in the availability of members.
        /// But when a product is move the links constains this product and check is false.
        /// When a product is add the link doesn't contaibs it yet. See availability for IsLinkable
        /// </summary>
        public static void CheckLinkMemberCompatibility(ChannelViewModel sourceChannel, ProductViewModel destProduct, LinkViewModel destLink, IList<LinkViewModel> links)
        {
            // True only when the source function is in no link yet and LinkDesigner reports auto
            // presets for it. It is computed once and used by both the link branch and the product
            // branch.
            var hasAutoPreset = HasAutoPresetsAndNotLinked(sourceChannel.Function);

            // Link-node branch, for when the drop target is an existing link. Both this branch and
            // the product branch can run in one call when both targets are given.
            if (destLink != null)
            {
                // sourceChannel is a member of the destination link and is compatible => not compatible
                if (links.FirstOrDefault(l => l.Members.Contains(sourceChannel) && l.Members.Intersect(destLink.Members).Any()) != null)
                {
                    // The source already shares a link with a member of the destination link, so
                    // it cannot join again. The return also skips the product branch below.
                    destLink.IsCompatible = false;
                    return;
                }

                // check if the current channel has at least on preset that is compatible with the destination link
                if (hasAutoPreset)
                {
                    // With auto presets, compatibility means that at least one preset of the
                    // source function fits the destination core link. This assignment overwrites
                    // the value the flag had before.
                    var presets = LinkDesigner.FindCompatiblePresets(destLink.CoreLink, sourceChannel.Function).ToList();
                    destLink.IsCompatible = presets.Any();
                }

                // The OR lets either the preset search or plain linkability mark the link
                // compatible. Direct linkability only counts when the source is not already a
                // member.
                destLink.IsCompatible |= !destLink.Members.Contains(sourceChannel) &&
                    LinkDesigner.IsLinkable(sourceChannel.Function, destLink.CoreLink); // => check if sourceChannel is compatible for fonctional -> function link
            }

            // Product branch: decides compatibility for each candidate channel of the product
            // under the cursor.
            if (destProduct != null)
            {
                var destChannels = new List<ChannelViewModel>();
                // Only load products and device products yield candidates. A product with neither
                // keeps an empty list, so none of its channels is updated.
                if (destProduct.Load != null)
                {

                    // A load exposes a single function, so only its first channel is checked.
                    // First throws InvalidOperationException if the load product has no channel.
                    destChannels.Add(destProduct.Channels.First()); // only add the function for the load
                }
                else if (destProduct.Device != null)
                {
                    // A device product offers every one of its channels as a possible destination.
                    destChannels = destProduct.Channels.ToList();
                }

                foreach (var destChannel in destChannels)
                {
                    // A channel that belongs to a scene is refused outright unless it is also
                    // flagged linkable and scene compatible. The remaining checks are then skipped
                    // for it.
                    if (destChannel.IsInScene && !destChannel.IsLinkableAndSceneCompatible)
                    {
                        destChannel.IsCompatible = false;
                        continue;
                    }

                    // one member of the destination device is
                    // already a member of the same link
                    if (links.FirstOrDefault(l => l.Members.Contains(sourceChannel) && l.Members.Contains(destChannel)) != null)
                    {
                        // The two channels are already together in one link, so another link
                        // between them is refused.
                        destChannel.IsCompatible = false;
                        continue;
                    }

                    // The preset search runs only when exactly one side has auto presets. The side
                    // without them is passed first, as the anchor, and the side with them second.
                    // When both or neither have them, no preset search is done.
                    var destHasAutoPresets = HasAutoPresetsAndNotLinked(destChannel.Function);
                    if (hasAutoPreset && !destHasAutoPresets)
                    {
                        // Example: the source has auto presets and the destination has none. If
                        // the search returns two presets, IsCompatible becomes true even before
                        // the linkability check below.
                        var presets = LinkDesigner.FindCompatiblePresets(destChannel.Function, sourceChannel.Function).ToList();
                        destChannel.IsCompatible = presets.Any();
                    }

                    if (!hasAutoPreset && destHasAutoPresets)
                    {
                        var presets = LinkDesigner.FindCompatiblePresets(sourceChannel.Function, destChannel.Function).ToList();
                        destChannel.IsCompatible = presets.Any();
                    }

                    // Plain linkability raises the flag to true as well, so either route is enough
                    // for the channel to be highlighted as compatible.
                    destChannel.IsCompatible |= LinkDesigner.IsLinkable(sourceChannel.Function, destChannel.Function);

                }
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so HasAutoPresets is never asked about a function that is
        /// already in a link.
        /// </summary>
        public static bool HasAutoPresetsAndNotLinked(IFunction function)
        {
            return !function.IsInLink() && LinkDesigner.HasAutoPresets(function);
        }

        /// <summary>
        /// Returns the status that AddOrUpdateLink dispatches on. It also changes the channels,
        /// because it writes EffectiveDirection on bidirectional members before the checks that
        /// read it.
        /// </summary>
        public static LinkCreationStatus CheckLinkCreation(FloorViewModel floor, ChannelViewModel firstChannelMember, ChannelViewModel secondChannelMember, bool isLinkToNode)
        {
            // A missing member can never be linked, so this is checked before anything touches the
            // channels.
            if (firstChannelMember == null || secondChannelMember == null)
            {
                return LinkCreationStatus.NotLinkable;
            }

            // cancel to can not link Functional product function with another function of the same product
            if (firstChannelMember == secondChannelMember && !isLinkToNode)
            {
                // Linking a channel to itself is allowed only when linking to a node, where the
                // second channel does not act as a separate destination.
                return LinkCreationStatus.NotLinkable;
            }

            // Must run before the checks below: CheckLinkProductToNode and GetLinkCreationStatus
            // read EffectiveDirection, not the declared Direction.
            DefineEffectiveDirectionFunctionalChannel(firstChannelMember, secondChannelMember);

            // The node path needs floor.SelectedLink to be set, because CheckLinkProductToNode
            // reads its Members and CoreLink. The product path compares the two channels against
            // every link on the floor.
            return isLinkToNode ? CheckLinkProductToNode(firstChannelMember, floor.SelectedLink, floor.Links) : CheckLinkBetweenProducts(firstChannelMember, secondChannelMember, floor.Links);
        }

        /// <summary>
        /// Only bidirectional members get an EffectiveDirection here, and it is always the opposite
        /// of the partner's declared direction. Members that are not bidirectional are left
        /// unchanged. If both are bidirectional, neither is assigned and their earlier values stay.
        /// </summary>
        private static void DefineEffectiveDirectionFunctionalChannel(ChannelViewModel firstChannelMember, ChannelViewModel secondChannelMember)
        {
            if (firstChannelMember.Function.Direction == FunctionDirection.Bidirectional)
            {
                if (secondChannelMember.Function.Direction == FunctionDirection.Output)
                {
                    // Example: the first member is bidirectional and the second is an Output. The
                    // first is treated as Input, and the second keeps its own value because it is
                    // not bidirectional.
                    firstChannelMember.EffectiveDirection = FunctionDirection.Input;
                    //don't return, check the second channel for bi direction
                }
                else if (secondChannelMember.Function.Direction == FunctionDirection.Input)
                {
                    firstChannelMember.EffectiveDirection = FunctionDirection.Output;
                    //don't return, check the second channel for bi direction
                }
            }

            // Runs even after the first member was assigned, so that a second bidirectional member
            // is also resolved against the first member's declared direction.
            if (secondChannelMember.Function.Direction == FunctionDirection.Bidirectional)
            {
                if (firstChannelMember.Function.Direction == FunctionDirection.Output)
                {
                    secondChannelMember.EffectiveDirection = FunctionDirection.Input;
                    return;
                }

                if (firstChannelMember.Function.Direction == FunctionDirection.Input)
                {
                    secondChannelMember.EffectiveDirection = FunctionDirection.Output;
                    return;
                }
            }
        }

        /// <summary>
        /// Decides whether one channel may join the selected link node. Branches on the channel's
        /// EffectiveDirection, which CheckLinkCreation has just set.
        /// </summary>
        private static LinkCreationStatus CheckLinkProductToNode(ChannelViewModel channelMember, LinkViewModel selectedLink, IEnumerable<LinkViewModel> links)
        {
            // We prevent to add the same function in a link 
            if (links.FirstOrDefault(l => l.Members.Contains(channelMember) && l.Members.Intersect(selectedLink.Members).Any()) != null)
            {
                // The channel already sits in a link that shares a member with the selected link,
                // so the same function would end up twice in one connection.
                return LinkCreationStatus.NotLinkable;
            }

            // If channelMember is input power and selectedLink is functional
            // We prevent to add input power function in functional link
            if (channelMember.EffectiveDirection == FunctionDirection.Input)
            {
                // An input joins the node only if the core model accepts it for the selected link.
                // Otherwise the user is told why the link was refused.
                if (LinkDesigner.IsLinkable(channelMember.Function, selectedLink.CoreLink))
                {
                    return LinkCreationStatus.AddMember;
                }

                return LinkCreationStatus.NotLinkableWithUserInformation;
            }

            // There is a timebug with linkOut, we turn off the test about function and product on the same link 
            // If channelMember is output power and is not already a member of the selected link
            // So we allow to add output power function in a functional link
            if (channelMember.EffectiveDirection == FunctionDirection.Output)
            {
                // First output route: the channel is not yet a member, and the parent product's
                // load, rather than the channel function, is what must be linkable to the selected
                // link.
                if (!selectedLink.Members.Contains(channelMember) && channelMember.Function is not null
                    && channelMember.ParentDevice.Load is not null
                    && LinkDesigner.IsLinkable(channelMember.ParentDevice.Load, selectedLink.CoreLink))
                {
                    // AddMember makes AddOrUpdateLink call AddMemberLinkToNode with this channel
                    // and the selected link.
                    return LinkCreationStatus.AddMember;
                }

                // output power function is a member of the selected link and the product output is not in the same link
                // => product output bus to functional link
                if (channelMember.ParentDevice.Device is not null
                    && LinkDesigner.IsLinkable(channelMember.Function, selectedLink.CoreLink))
                    return LinkCreationStatus.AddMember;

                // Neither output route applied, so the refusal is reported to the user.
                return LinkCreationStatus.NotLinkableWithUserInformation;
            }

            // A bidirectional channel whose direction was left unresolved (both members
            // bidirectional, or no partner direction) is accepted only on plain linkability.
            if (channelMember.EffectiveDirection == FunctionDirection.Bidirectional)
            {
                //Hardwired output
                if (LinkDesigner.IsLinkable(channelMember.Function, selectedLink.CoreLink))
                    return LinkCreationStatus.AddMember;
                return LinkCreationStatus.NotLinkableWithUserInformation;
            }

            // Any other EffectiveDirection value is rejected with an exception instead of being
            // given a status.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ordered checks for a product-to-product link. Only core incompatibility yields
        /// NotCompatible; the other refusals yield NotLinkable or the informative variant.
        /// </summary>
        private static LinkCreationStatus CheckLinkBetweenProducts(ChannelViewModel firstChannelMember, ChannelViewModel secondChannelMember, IEnumerable<LinkViewModel> links)
        {
            if (!LinkDesigner.IsLinkable(firstChannelMember.Function,secondChannelMember.Function))
            {
                return LinkCreationStatus.NotCompatible;
            }

            // Relies on the IsCompatible flag that CheckLinkMemberCompatibility set while the user
            // was hovering the destination channel.
            if (!secondChannelMember.IsCompatible)
            {
                return LinkCreationStatus.NotLinkable;
            }

            // one member of the destination device is already a member of the same link
            if (links.FirstOrDefault(l => l.Members.Contains(firstChannelMember) && l.Members.Contains(secondChannelMember)) != null)
            {
                // The pair already shares a link, so a second connection between them is refused.
                return LinkCreationStatus.NotLinkable;
            }

            //fonctional input-input or fonctional output-output
            if (firstChannelMember.Function.Direction == FunctionDirection.Input && secondChannelMember.Function.Direction == FunctionDirection.Input)
            {
                // Uses the declared directions, not the effective ones. Two inputs or two outputs
                // can never form a link, and the user is told so. Bidirectional pairs pass
                // through.
                return LinkCreationStatus.NotLinkableWithUserInformation;
            }

            //fonctional input-input or fonctional output-output
            if (firstChannelMember.Function.Direction == FunctionDirection.Output && secondChannelMember.Function.Direction == FunctionDirection.Output)
            {
                return LinkCreationStatus.NotLinkableWithUserInformation;
            }

            // Scene links are ignored when deciding whether a member counts as linked, so scene
            // membership alone never triggers the add-to-existing logic.
            return GetLinkCreationStatus(firstChannelMember.EffectiveDirection, firstChannelMember.IsLinkedExcludingSceneLink(),
                                                     secondChannelMember.EffectiveDirection, secondChannelMember.IsLinkedExcludingSceneLink());
        }

        /// <summary>
        /// Decision table keyed on the first member's effective direction and linked state. The
        /// second member's direction is only consulted for a linked output. Example: first Output
        /// linked and second Input linked gives AddMember. First Output linked and second Output
        /// unlinked gives UserChoiceRequired.
        /// </summary>
        private static LinkCreationStatus GetLinkCreationStatus(
            FunctionDirection firstMemberDirection, bool firstMemberIsLinked,
            FunctionDirection secondMemberDirection, bool secondMemberIsLinked)
        {
            // Fonctional input
            if (firstMemberDirection == FunctionDirection.Input && !firstMemberIsLinked)
            {
                if (!secondMemberIsLinked)
                {
                    // Neither side is in a link yet, so a brand-new link can be created without
                    // asking.
                    return LinkCreationStatus.DirectlyLinkable;
                }
                else
                {
                    // The destination is already linked, so the user must choose between joining
                    // that link and creating a new one.
                    return LinkCreationStatus.UserChoiceRequired;
                }
            }
            else if (firstMemberDirection == FunctionDirection.Input && firstMemberIsLinked)
            {
                // The input already has a link, so the other member is added to it without asking.
                return LinkCreationStatus.AddMember;
            }

            // Fonctional output
            if (firstMemberDirection == FunctionDirection.Output && !firstMemberIsLinked)
            {
                if (!secondMemberIsLinked)
                {
                    return LinkCreationStatus.DirectlyLinkable;
                }
                else
                {
                    // An unlinked output is attached to the link the second member already belongs
                    // to.
                    return LinkCreationStatus.AddMember;
                }
            }
            else if (firstMemberDirection == FunctionDirection.Output && firstMemberIsLinked)
            {
                if (secondMemberDirection == FunctionDirection.Input && secondMemberIsLinked)
                {
                    return LinkCreationStatus.AddMember;
                }
                else
                {
                    return LinkCreationStatus.UserChoiceRequired;
                }
            }

            // Hardwired output
            if (firstMemberDirection == FunctionDirection.Bidirectional && !firstMemberIsLinked)
            {
                if (!secondMemberIsLinked)
                {
                    return LinkCreationStatus.DirectlyLinkable;
                }
                else
                {
                    return LinkCreationStatus.UserChoiceRequired;
                }
            }
            else if (firstMemberDirection == FunctionDirection.Bidirectional && firstMemberIsLinked)
            {
                // A linked bidirectional member always leaves the choice to the user, whatever the
                // second member's state.
                return LinkCreationStatus.UserChoiceRequired;
            }

            // Reached only for a first-member direction other than Input, Output or Bidirectional.
            throw new NotSupportedException("");
        }

        /// <summary>
        /// The view model returned by AddNewLink is added to the first floor only when it succeeds.
        /// False tells the caller to show an error.
        /// </summary>
        private static bool CreateLink(
            Domain domain,
            FloorViewModel firstFloor,
            ChannelViewModel firstChannelMember,
            ChannelViewModel secondChannelMember,
            Point firstFloorPoint)
        {
            var linkViewModel = AddNewLink(domain, firstFloor, firstChannelMember, secondChannelMember, firstFloorPoint);
            if (linkViewModel != null)
            {
                firstFloor.Links.Add(linkViewModel);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The same view model instance is added to both floors, so changes made on either floor
        /// show on both.
        /// </summary>
        private static bool CreateMultifloorLink(
            Domain domain,
            FloorViewModel firstFloor,
            ChannelViewModel firstChannelMember,
            ChannelViewModel secondChannelMember,
            Point firstFloorPoint,
            FloorViewModel secondFloor,
            Point secondFloorPoint)
        {
            var linkViewModel = AddNewLink(domain, firstFloor, firstChannelMember, secondChannelMember, firstFloorPoint, isMultifloorLink: true, secondFloor: secondFloor, secondFloorPoint: secondFloorPoint);

            if (linkViewModel != null)
            {
                firstFloor.Links.Add(linkViewModel);
                secondFloor.Links.Add(linkViewModel);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does not create a LinkViewModel. It reuses the floor's selected link view model and
        /// attaches a freshly created core link to it. Returns null, after deleting that core link,
        /// when a member cannot join it. The bus branch checks for a null selected link; the power
        /// branch and the position steps dereference it.
        /// </summary>
        public static LinkViewModel AddNewLink(
            Domain domain,
            FloorViewModel firstFloor,
            ChannelViewModel firstChannelMember,
            ChannelViewModel secondChannelMember,
            Point firstFloorPoint,
            bool isMultifloorLink = false,
            FloorViewModel secondFloor = null,
            Point secondFloorPoint = default)
        {

            // a link need to be selected
            // in case of a link to node multifloor, the floor.SelectedLink can be null
            LinkViewModel linkViewModel = firstFloor.SelectedLink;

            // For a multifloor link the second floor's selected node is the one that receives the
            // new core link.
            if (secondFloor != null) // it must be a multifloor link
                linkViewModel = secondFloor.SelectedLink;


            //Create a new CoreLink
            var newLink = LinkDesigner.CreateLink(domain, "Link");

            // Members are processed first then second, each as an outbound member of the new core
            // link.
            var channelMembers = new List<ChannelViewModel> { firstChannelMember, secondChannelMember };

            foreach (var memberChannel in channelMembers)
            {
                // Bus functions join with a BusLinkMember built from the channel's BusFunction.
                if (memberChannel.Function is BusFunction)
                {
                    if (linkViewModel != null && LinkDesigner.IsLinkable(memberChannel.Function, newLink))
                    {
                        linkViewModel.Members.Add(memberChannel);
                        LinkDesigner.AddConnectionMember(newLink, new BusLinkMember(memberChannel.BusFunction), isOutbound: true);
                    }
                    else
                    {

                        // Deletes the half-built core link and clears the floor's selection. The
                        // null return makes the caller show an error dialog.
                        RemoveUnCompatibleLink(firstFloor, newLink, domain);
                        return null; // => unable to create the new link, there is a conflict in fonctional link direction
                    }
                }

                // A power device joins as a PowerLinkMember, built by casting the channel function
                // to PowerDevice.
                if (memberChannel.Function is PowerDevice)
                {
                    if (LinkDesigner.IsLinkable(memberChannel.Function, newLink))
                    {
                        linkViewModel.Members.Add(memberChannel);
                        LinkDesigner.AddConnectionMember(newLink, new PowerLinkMember((PowerDevice)memberChannel.Function), isOutbound: true);
                    }
                    else
                    {
                        RemoveUnCompatibleLink(firstFloor, newLink, domain);
                        return null; // => unable to create the new link, there is a conflict in fonctional link direction
                    }
                }

            }

            // Multifloor: the view model takes the second floor's point, and the core link is
            // mapped on both floors and renamed to the node id held by the view model.
            if (isMultifloorLink)
            {
                // in multi floor case, we need to set the X and Y point of the link to the one of the node label, saved as second floor point in database
                linkViewModel.X = secondFloorPoint.X;
                linkViewModel.Y = secondFloorPoint.Y;

                LinkDesigner.SetMap(newLink, firstFloor.Floor, firstFloorPoint.X, firstFloorPoint.Y);
                if (secondFloor != null)
                {
                    LinkDesigner.SetMap(newLink, secondFloor.Floor, secondFloorPoint.X, secondFloorPoint.Y);
                    newLink.Name = linkViewModel.MultifloorLinkNodeId;

                    // It's the creation of a multifloor link, so we change the link name
                    LinkDesigner.ModifyLink(newLink);
                }
            }
            else
            {
                // Single floor: the view model and the core map both take the first floor's point.
                linkViewModel.X = firstFloorPoint.X;
                linkViewModel.Y = firstFloorPoint.Y;

                LinkDesigner.SetMap(newLink, firstFloor.Floor, firstFloorPoint.X, firstFloorPoint.Y);
            }

            // The core link is attached only after all members and positions were accepted;
            // failure paths return before this line.
            linkViewModel.CoreLink = newLink;
            return linkViewModel;
        }



        /// <summary>
        /// Main entry point for a drop. Applies presets, checks the status, performs the change,
        /// and returns the status. warning is non-empty only when a single preset was applied
        /// without asking the user.
        /// </summary>
        public static LinkCreationStatus AddOrUpdateLink(
            Domain domain,
            FloorViewModel firstFloor,
            ChannelViewModel firstChannelMember,
            ChannelViewModel secondChannelMember,
            Point firstFloorPoint,
            bool isLinkToNode,
            out string warning,
            FloorViewModel secondFloor = null,
            Point secondFloorPoint = default)
        {
            // warning must be assigned on every path, since it is an out parameter, so it starts
            // empty.
            warning = string.Empty;

            var isMultifloorLink = secondFloor != null;
            // For a multifloor drop, the links searched during the preset step are those of the
            // second floor.
            var destFloor = secondFloor != null ? secondFloor : firstFloor;

            // Runs before CheckLinkCreation, so the creation checks see the functions with any
            // preset already applied.
            var presetResult = AutoPresetWork(firstChannelMember, secondChannelMember, firstFloor.SelectedLink, destFloor.Links, isLinkToNode);
            // Item3 is true only when exactly one preset was found, it differed from the current
            // preset, and it was applied.
            if (presetResult.Item3)
            {
                // Item2 is the channel whose preset changed. Its preset and channel labels fill
                // the warning text.
                var function = presetResult.Item2?.BusFunction;
                warning = string.Format(Resources_Design.txtSinglePresetApplied, function?.Preset.Label(), function?.Channel.Label());
            }

            // Item1 is null only when the user closed the preset dialog without checking skip.
            // Item1 false, meaning skipped, continues to link creation.
            if (!presetResult.Item1.HasValue)
            {
                //preset choose sent a cancelled, meaning the user click on the
                // close button of the modal, without cancelling the link creation
                // we stay on the original design state
                return LinkCreationStatus.Cancelled;
            }

            // CheckLinkCreation also sets the EffectiveDirection that the branches below depend
            // on.
            var linkCreationStatus = CheckLinkCreation(firstFloor, firstChannelMember, secondChannelMember, isLinkToNode);

            switch (linkCreationStatus)
            {

                // Shows the refusal message, then joins the shared tail through goto case so the
                // selection message is still sent.
                case LinkCreationStatus.NotLinkableWithUserInformation:
                    {
                        ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.errorUncompatibleLink, true,
                                                                       Resources_Design.errorModalTitle);
                        goto case LinkCreationStatus.NotLinkable;
                    }
                // A new link is created. A failure here is shown as an error, but the returned
                // status stays DirectlyLinkable.
                case LinkCreationStatus.DirectlyLinkable:
                    {
                        if (!isMultifloorLink)
                        {
                            // If we can not link, it's a internal app error, the link was say HasPotentialEffectiveChanneConnexion
                            if (!CreateLink(domain, firstFloor, firstChannelMember, secondChannelMember, firstFloorPoint))
                            {
                                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.msgErrorCannotCreateLink, true,
                                                                       Resources_Design.errorModalTitle);
                            }
                        }
                        else
                        {
                            if (!CreateMultifloorLink(domain, firstFloor, firstChannelMember, secondChannelMember, firstFloorPoint, secondFloor, secondFloorPoint))
                            {
                                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.msgErrorCannotCreateLink, true,
                                                                       Resources_Design.errorModalTitle);
                            }
                        }

                        goto case LinkCreationStatus.NotLinkable;
                    }

                // Multifloor passes both points so the node can be placed on the other floor. Node
                // drops add the first channel to the selected link.
                case LinkCreationStatus.AddMember:
                    {
                        if (isMultifloorLink)
                        {
                            AddMemberLink(domain, firstChannelMember, secondChannelMember, firstFloor, secondFloor, isMultifloorLink, firstFloorPoint, secondFloorPoint);
                        }
                        else
                        {
                            if (isLinkToNode)
                            {
                                AddMemberLinkToNode(firstChannelMember, firstFloor.SelectedLink);
                            }
                            else
                            {
                                AddMemberLink(domain, firstChannelMember, secondChannelMember, firstFloor, secondFloor, isMultifloorLink);
                            }
                        }

                        goto case LinkCreationStatus.NotLinkable;
                    }

                // A multifloor drop never asks the user; it always creates a new multifloor link.
                case LinkCreationStatus.UserChoiceRequired:
                    {

                        if (isMultifloorLink)
                        {

                            if (!CreateMultifloorLink(domain, firstFloor, firstChannelMember, secondChannelMember, firstFloorPoint, secondFloor, secondFloorPoint))
                                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.errorUncompatibleLink, true,
                                       Resources_Design.errorModalTitle);

                            goto case LinkCreationStatus.NotLinkable;
                        }

                        // Yes adds to the existing link, No creates a new link, and Cancel changes
                        // nothing. In every case control reaches the shared tail.
                        var result = ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.msgAddLinkToExistingModalLabel, true,
                                                                       Resources_Design.msgAddLinkToExistingModalLabelTitle, DialogButtons.YesNoCancel);

                        if (result == DialogButtonResult.Yes)
                        {
                            if (isLinkToNode)
                            {
                                // The first channel is passed if its function is already in a
                                // link, otherwise the second.
                                var functionToAdd = firstChannelMember.Function.IsInLink() ? firstChannelMember : secondChannelMember;
                                AddMemberLinkToNode(functionToAdd, firstFloor.SelectedLink);
                            }
                            else
                            {
                                AddMemberLink(domain, firstChannelMember, secondChannelMember, firstFloor, secondFloor, isMultifloorLink);
                            }
                        }
                        else if (result == DialogButtonResult.No)
                        {
                            // Single-floor path only, since the multifloor case has already left
                            // this branch.
                            if(!CreateLink(domain, firstFloor, firstChannelMember, secondChannelMember, firstFloorPoint))
                            {
                                // If we can not link, you have internal app error, the link was says HasPotentialEffectiveChanneConnexion
                                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.errorUncompatibleLink, true,
                                       Resources_Design.errorModalTitle);
                            }
                        }

                        goto case LinkCreationStatus.NotLinkable;
                    }

                // Shared tail for every branch. It returns the status computed earlier, even when
                // the creation attempted above failed.
                case LinkCreationStatus.NotLinkable:
                case LinkCreationStatus.NotCompatible:
                    {
                        // The channel whose preset changed is selected only for single-floor drops
                        // while a product is selected.
                        if (presetResult.Item2 != null && secondFloor == null && firstFloor.SelectedProduct != null)
                        {
                            // Send a message for selecting the channel of the automatic preset
                            EventAggregator.Instance.Publish(new UpdateSelectedItemEventMessage { Channel = presetResult.Item2, Product = presetResult.Item2.ParentDevice });
                        }

                        return linkCreationStatus;
                    }
                default:
                    {
                        // Every status that CheckLinkCreation returns in this class is handled
                        // above, so only other values reach this throw.
                        throw new NotSupportedException($"The LinkCreationStatus {linkCreationStatus} is not supported");
                    }
            }
        }


        /// <summary>
        /// Returns (continue, changed channel, single preset applied). Item1 is true to go on, null
        /// when cancelled, and false when the user chose skip. Only the side that has auto presets,
        /// while the other does not, gets a preset.
        /// </summary>
        private static Tuple<bool?, ChannelViewModel, bool> AutoPresetWork(ChannelViewModel sourceChannel, ChannelViewModel destChannel, LinkViewModel destLink,
                                                                           IList<LinkViewModel> links, bool isLinkToNode)
        {
            var singlePresetApplied = false;
            var hasAutoPreset = HasAutoPresetsAndNotLinked(sourceChannel.Function);
            var presets = new List<ChannelTypePreset>();
            IFunction function = null;
            ChannelViewModel channel = null;

            // Node drop: the source's presets are matched against the node's core link.
            if (isLinkToNode && destLink != null)
            {
                if (hasAutoPreset)
                {
                    function = sourceChannel.Function;
                    channel = sourceChannel;
                    presets = LinkDesigner.FindCompatiblePresets(destLink.CoreLink, function).ToList();
                }
            }


            // A destination channel overrides what the node branch found, because function,
            // channel and presets are all reassigned.
            if (destChannel != null)
            {
                var destHasAutoPresets = HasAutoPresetsAndNotLinked(destChannel.Function);
                if (hasAutoPreset && !destHasAutoPresets)
                {
                    function = sourceChannel.Function;
                    channel = sourceChannel;
                    // If the destination is in a functional link, presets are matched against that
                    // link, otherwise against its function alone.
                    if (destChannel.Function.IsInLink())
                    {
                        if (destChannel.Function.GetLinks().FirstOrDefault(l => l.LinkType == LinkType.Functional) != null)
                        {
                            // First requires that one of the given links contains destChannel.
                            presets = LinkDesigner.FindCompatiblePresets(links.First(l => l.Members.Contains(destChannel)).CoreLink, function).ToList();
                        }
                        else
                        {
                            presets = LinkDesigner.FindCompatiblePresets(destChannel.Function, function).ToList();
                        }
                    }
                    else
                    {
                        presets = LinkDesigner.FindCompatiblePresets(destChannel.Function, function).ToList();
                    }
                }
                else if (!hasAutoPreset && destHasAutoPresets)
                {
                    // Mirror case: the destination function receives the preset, with the source
                    // as anchor.
                    function = destChannel.Function;
                    channel = destChannel;
                    if (sourceChannel.Function.IsInLink())
                    {
                        if (sourceChannel.Function.GetLinks().FirstOrDefault(n => n.LinkType == LinkType.Functional) != null)
                        {
                            presets = LinkDesigner.FindCompatiblePresets(links.First(l => l.Members.Contains(sourceChannel)).CoreLink, function).ToList();
                        }
                        else
                        {
                            presets = LinkDesigner.FindCompatiblePresets(sourceChannel.Function, function).ToList();
                        }
                    }
                    else
                    {
                        presets = LinkDesigner.FindCompatiblePresets(sourceChannel.Function, function).ToList();
                    }
                }
            }

            // Nothing to apply: the drop goes on unchanged with no single-preset warning.
            if (presets.Count == 0) return new Tuple<bool?, ChannelViewModel, bool>(true, null, singlePresetApplied); //should never happen (AssertLinkCanBeCreated)
            if (function == null) return new Tuple<bool?, ChannelViewModel, bool>(true, null, singlePresetApplied); //should never happen (Debug Assert)

            ChannelTypePreset preset;
            // A single match is applied without a dialog, which is why the caller shows a warning.
            if (presets.Count == 1)
            {
                preset = presets.First();
                singlePresetApplied = true;
            }
            else
            {
                // Several matches open the dialog. Cancel (null) or skip (false) is passed back
                // with no channel, so no preset is applied.
                var r = ChoosePreset(presets, function, out preset);
                if (!r.GetValueOrDefault())
                    return new Tuple<bool?, ChannelViewModel, bool>(r, null, singlePresetApplied);
            }

            // No preset was chosen, or the chosen one is already current, so nothing is applied
            // and the warning flag is cleared.
            if (preset == null || function.Preset == preset)
                return new Tuple<bool?, ChannelViewModel, bool>(true, null, false);

            // The processor is built from the function's device, cast to BusDevice or PowerDevice
            // according to the function type.
            var processor = function.FunctionType == FunctionType.Bus ? new ActivationProcessor((BusDevice)function.Device) : new ActivationProcessor((PowerDevice)function.Device);
            BusFunctionDesigner.ApplyPreset(function, preset, processor, true);
            // The first argument is true for power functions. The parent device's channels are
            // updated with the same processor that applied the preset.
            ChannelHelper.TryUpdateChannels(function.FunctionType == FunctionType.Power, channel.ParentDevice, processor);
            // Item2 tells AddOrUpdateLink which channel to select afterwards.
            return new Tuple<bool?, ChannelViewModel, bool>(true, channel, singlePresetApplied);
        }

        /// <summary>
        /// Shows the preset picker modally. Returns true with the chosen preset, null on cancel
        /// without skip, and false on cancel with skip. preset is null whenever the result is not
        /// true.
        /// </summary>
        public static bool? ChoosePreset(IEnumerable<ChannelTypePreset> presets, IFunction function, out ChannelTypePreset preset)
        {
            var linkAutoPresetControl = new LinkAutoPresetControl(presets, function.Preset, function.Device.Name, function.Name);
            var linkAutoPresetModalWindow =
                new ModalDialogWindow(
                    Application.Current.MainWindow,
                    linkAutoPresetControl,
                    true,
                    Resources_Design.titleAutoPresetLinkCreation,
                    DialogButtons.None,
                     DialogIcon.None); //ResizeMode="CanResize" => is not WPF Drag and Drop compatible: DoNotWrapSibling="True"

            // The control closes its own window through this delegate, which must be wired before
            // ShowDialog blocks.
            linkAutoPresetControl.CloseModal = linkAutoPresetModalWindow.Close;
            // Blocks until the control closes the window, after which Result, Skipped and
            // SelectedPreset are read.
            linkAutoPresetModalWindow.ShowDialog(true);

            // Result provided by the modal is sent back in the ResultCommand delegate, triggered by LinkAutoPresetControl
            if (linkAutoPresetControl.Result == DialogButtonResult.Cancel)
            {
                preset = null; // No preset chosen: cancelled unless the user checked "Skip automatic"
                if (!linkAutoPresetControl.Skipped)
                {
                    return null;
                }

                return false;
            }
            // we clicked on the Ok button, normal choosing is enough
            preset = linkAutoPresetControl.SelectedPreset.ChannelTypePreset;
            // OK: the preset taken from the selected entry is returned with true.
            return true;


        }

        /// <summary>
        /// A device product joins as a bus member and a load product as a power member. If the
        /// function is not linkable to the node, nothing changes and nothing is reported.
        /// </summary>
        private static void AddMemberLinkToNode(ChannelViewModel channelMember, LinkViewModel selectedLink)
        {
            if (channelMember.ParentDevice.Device != null)
            {
                if (LinkDesigner.IsLinkable(channelMember.Function, selectedLink.CoreLink))
                {
                    AddBusMemberLink(channelMember, selectedLink);
                }

            }

            if (channelMember.ParentDevice.Load != null)
            {
                if (LinkDesigner.IsLinkable(channelMember.Function, selectedLink.CoreLink))
                {
                    AddPowerMemberLink(channelMember, selectedLink);
                }
            }
        }

        /// <summary>
        /// Picks the anchor, the channel whose link is extended, and the channel to add, then
        /// delegates to the single-floor or multifloor path.
        /// </summary>
        private static void AddMemberLink(
            Domain domain,
            ChannelViewModel firstMemberChannel,
            ChannelViewModel secondMemberChannel,
            FloorViewModel firstFloor,
            FloorViewModel secondFloor,
            bool isMultifloorLink,
            Point firstFloorPoint = default,
            Point secondFloorPoint = default)
        {
            ChannelViewModel linkedChannelMember = null;
            ChannelViewModel channelMemberToAdd = null;
            // When both are in links, an Input is preferred as the anchor, then a Bidirectional
            // member. Example: first Output and second Input makes the second the anchor and adds
            // the first.
            if (firstMemberChannel.Function.IsInLink() && secondMemberChannel.Function.IsInLink())
            {
                //if both are in links
                if (firstMemberChannel.Function.Direction == FunctionDirection.Input)
                {
                    // We prefere input for the second/destination channel
                    linkedChannelMember = firstMemberChannel;
                    channelMemberToAdd = secondMemberChannel;
                }
                else if (secondMemberChannel.Function.Direction == FunctionDirection.Input)
                {
                    // We prefere input for the second/destination channel
                    linkedChannelMember = secondMemberChannel;
                    channelMemberToAdd = firstMemberChannel;
                }
                // Prefers Output rather than hardwired
                else if (firstMemberChannel.Function.Direction == FunctionDirection.Bidirectional)
                {
                    linkedChannelMember = firstMemberChannel;
                    channelMemberToAdd = secondMemberChannel;
                }
                else if (secondMemberChannel.Function.Direction == FunctionDirection.Bidirectional)
                {
                    linkedChannelMember = secondMemberChannel;
                    channelMemberToAdd = firstMemberChannel;
                }
                else
                {
                    // Both are linked and neither is an Input or Bidirectional, so no anchor is
                    // chosen and nothing is added.
                    return;
                }
            }
            else if (firstMemberChannel.Function.IsInLink())
            {
                linkedChannelMember = firstMemberChannel;
                channelMemberToAdd = secondMemberChannel;
            }
            else if (secondMemberChannel.Function.IsInLink())
            {
                linkedChannelMember = secondMemberChannel;
                channelMemberToAdd = firstMemberChannel;
            }

            // The optional points are only passed, and only meaningful, in the multifloor case.
            if (isMultifloorLink)
            {
                AddMemberMultifloorLink(domain, firstFloor, secondFloor, linkedChannelMember, channelMemberToAdd, firstFloorPoint, secondFloorPoint);
            }
            else
            {

                AddMemberLink(firstFloor.Links, linkedChannelMember, channelMemberToAdd);
            }
        }

        /// <summary>
        /// Extends the anchor's link onto the other floor. The floor holding the anchor's link
        /// decides which floor and point become the destination.
        /// </summary>
        private static void AddMemberMultifloorLink(
            Domain domain,
            FloorViewModel firstFloor,
            FloorViewModel secondFloor,
            ChannelViewModel linkedChannelMember,
            ChannelViewModel channelMemberToAdd,
            Point firstFloorPoint,
            Point secondFloorPoint)
        {
            // find the linkVM, taking into account that, fo multifloor link, the first and second floor can be swap
            FloorViewModel destFloor;
            Point destFloorPoint;

            // check if the linkedChannelMember is part of the link on the first floor
            var link = firstFloor.Links.FirstOrDefault(l => l.Members.Contains(linkedChannelMember));

            // The anchor was not found on the first floor, so the roles swap and the first floor
            // becomes the destination.
            if (link == null)   // link is null if the linkedChannelMember is part of the link on the second floor
            {
                link = secondFloor.Links.FirstOrDefault(l => l.Members.Contains(linkedChannelMember));

                destFloor = firstFloor; // data floor point must be in first floor
                destFloorPoint = firstFloorPoint;
            }
            else // linkedChannelMember is part of the link on the first floor (normal case)
            {
                destFloor = secondFloor;
                destFloorPoint = secondFloorPoint;
            }

            // The anchor is in neither floor's links, so nothing is changed.
            if (link == null)
                return;

            // Set the data of the node on the floor the link joins
            LinkDesigner.SetMap(link.CoreLink, destFloor.Floor, destFloorPoint.X, destFloorPoint.Y);

            // we need to add the second floor in the floor link collection
            var floors = link.Members.Select(GetFloorDomain).Distinct().ToList();
            // The floors are counted before the new member is added, so a count of one means the
            // link is becoming multifloor now. It is then added to the destination floor, mapped
            // there, and given the next free node name.
            if (floors.Count == 1)
            {

                destFloor.Links.Add(link);

                // And set is position on the new floor
                LinkDesigner.SetMap(link.CoreLink, destFloor.Floor, destFloorPoint.X, destFloorPoint.Y);

                // Set Name
                var nextName = ComputeNextMultifloorLinkName(domain);
                // The name is stored on both the view model and the core link so they match, and
                // MoveLink records the change in the domain.
                var core = link.CoreLink;
                link.SetMultifloorLinkNodeName(nextName);
                core.Name = nextName;
                LinkDesigner.MoveLink(domain, core);
            }
            else
            {
                // The link already spans floors, so it is only added to the destination floor if
                // it is missing, which avoids a duplicate entry.
                if (!destFloor.Links.Contains(link))
                    destFloor.Links.Add(link);
            }

            // we can now add the member channel
            if (channelMemberToAdd.Function is BusFunction)
            {
                // The new member goes onto the same view model instance that both floors now
                // share.
                AddBusMemberLink(channelMemberToAdd, link);
            }

            if (channelMemberToAdd.Function is PowerDevice)
            {
                AddPowerMemberLink(channelMemberToAdd, link);
            }

        }

        // Add a link member of type (Bus or Power) without know who is the linked channel member or channel memvber to add
        private static void AddMemberLink(IEnumerable<LinkViewModel> firstFloorLinks, ChannelViewModel linkedChannelMember, ChannelViewModel channelMemberToAdd)
        {
            // findlink in firstFloor, it's a normal starus
            var firstFloorLink = firstFloorLinks.FirstOrDefault(l => l.Members.Contains(linkedChannelMember));

            // The anchor's link is looked up in the first floor's links, then the member is added
            // as a bus or power member according to its function type.
            if (channelMemberToAdd.Function is BusFunction)
            {
                AddBusMemberLink(channelMemberToAdd, firstFloorLink);
            }
            if (channelMemberToAdd.Function is PowerDevice)
            {
                AddPowerMemberLink(channelMemberToAdd, firstFloorLink);
            }

        }

        /// <summary>
        /// Updates the view model, adds the core outbound member, then calls ModifyLink so the core
        /// model records the change.
        /// </summary>
        private static void AddBusMemberLink(ChannelViewModel channel, LinkViewModel originLink)
        {
            originLink.Members.Add(channel); //Add Channel in the start node
            LinkDesigner.AddConnectionMember(originLink.CoreLink, new BusLinkMember(channel.BusFunction), isOutbound: true);
            LinkDesigner.ModifyLink(originLink.CoreLink);
        }

        /// <summary>
        /// Same steps as AddBusMemberLink, but the channel's function is cast to PowerDevice for a
        /// power member.
        /// </summary>
        private static void AddPowerMemberLink(ChannelViewModel loadChannel, LinkViewModel originLink)
        {
            originLink.Members.Add(loadChannel); //create Load Link with Load
            LinkDesigner.AddConnectionMember(originLink.CoreLink, new PowerLinkMember((PowerDevice)loadChannel.Function), isOutbound: true);
            LinkDesigner.ModifyLink(originLink.CoreLink);
        }


        // Primary called to initialize the links on floor view model.
        // Create link view model and fill the collection on each floor the link applies
        public static void InitializeLinks(Domain domain, ObservableCollection<ProductViewModel> allProducts, List<FloorViewModel> floors)
        {
            // Builds one view model per core link; scenes are listed by the scene panel, not drawn.
            var allLinks = domain.GetLinks().Where(l => l.LinkType != LinkType.Scene);
            // Each non-scene core link becomes one view model whose members are resolved back to
            // channel view models.
            foreach (var link in allLinks)
            {
                // For each link in core model we create associted link view model
                var linkViewModel = new LinkViewModel();

                foreach (var function in link.GetFunctions(FunctionType.Undefined))
                {
                    var tmpDevice = function.GetDevice();

                    // Scan all product and find the product corresponding to the function, with corresponding channel
                    if (tmpDevice is BusDevice busDevice)
                    {
                        // Bus members are matched by device id and then by function id, so only
                        // the channel that carries that function is added.
                        foreach (var p in allProducts)
                        {
                            if (p.Device?.Id == busDevice.Id)
                            {
                                var c = p.Channels.FirstOrDefault(c => c.Function.Id == function.Id);
                                if (c != null)
                                {
                                    linkViewModel.Members.Add(c);
                                }
                            }
                        }
                    }

                    // A power device maps to a load product, represented by its first channel.
                    if (tmpDevice is PowerDevice pwd)
                    {
                        foreach (var p in allProducts)
                        {
                            if (p.Load?.Id == pwd.Id)
                            {
                                var c = p.Channels.FirstOrDefault();
                                linkViewModel.Members.Add(c);
                            }
                        }
                    }
                }

                // Links resolving to fewer than two displayed channels get no view model and are
                // not shown on any floor.
                if (linkViewModel.Members.Count > 1) // no need to diplay single member link
                {
                    // The distinct floors of the members decide on which floors the view model is
                    // shown.
                    var allChannelFloor = linkViewModel.Members.Select(GetFloorDomain).Distinct().ToList();
                    linkViewModel.CoreLink = link;
                    // The card goes back where it was saved; a multifloor link's view model takes
                    // the position on the last of its floors, as AddNewLink gives it the second's.
                    var map = allChannelFloor.Where(f => link.Maps.ContainsKey(f.Id)).Select(f => link.Maps[f.Id]).LastOrDefault();
                    // The position is only set when the core link has a map on one of the member
                    // floors.
                    if (map != null)
                    {
                        linkViewModel.X = map.X;
                        linkViewModel.Y = map.Y;
                    }
                    // A link spanning several floors shows its core name as the node name.
                    if (allChannelFloor.Count > 1)
                        linkViewModel.SetMultifloorLinkNodeName(linkViewModel.CoreLink.Name);

                    // Add the link in each floor where link members reside
                    foreach (var f in allChannelFloor)
                    {
                        // One view model is shared by every floor it spans.
                        FindFloorViewModel(f, floors).Links.Add(linkViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the parents of the device's domain until it reaches a Floor, or a domain
        /// without a parent, which is then returned. Example: a device in a room under a floor
        /// returns that floor.
        /// </summary>
        public static Domain GetFloorDomain(ChannelViewModel channelViewModel)
        {
            var floor = channelViewModel.Function.GetDevice().Domain;
            while (floor.DomainType != DomainType.Floor && floor.Parent != null)
            {
                floor = floor.Parent;
            }
            return floor;
        }

        /// <summary>
        /// True for fewer than two members, or when no Input and no Bidirectional member exists, or
        /// no Output and no Bidirectional member. Example: three Outputs gives true, while one
        /// Input and one Output gives false. Uses the declared directions.
        /// </summary>
        public static bool IsLinkToBeRemoved(LinkViewModel link)
        {
            var nbMembers = link.Members.Count;
            var sourceFunctionsCount = link.Members.Count(m => m.Function.Direction == FunctionDirection.Input);
            var destFunctionsCount = link.Members.Count(m => m.Function.Direction == FunctionDirection.Output);
            var hardWiredFunctionsCount = link.Members.Count(m => m.Function.Direction == FunctionDirection.Bidirectional);

            return nbMembers < 2 ||
                   (sourceFunctionsCount == 0 && hardWiredFunctionsCount == 0) ||
                   (destFunctionsCount == 0 && hardWiredFunctionsCount == 0); // Link has no effective connexion
        }

        // Use to find a link number from existing link going to the max number of existing link
        public static string ComputeNextMultifloorLinkName(Domain building)
        {
            // Returns one more than the highest index found, or 1 when none exists. Example:
            // indices 2 and 5 give the label followed by " 6".
            var nextValue = 1;
            foreach (var link in building.GetLinks())
            {
                // The index is parsed from the text after the first three characters. Names that
                // fail to parse are skipped.
                if (link.Name.StartsWith(Resources_Design.multifloorLinkNodeLabel) && int.TryParse(link.Name.Substring(3), out var linkIndex))
                {
                    if (linkIndex >= nextValue)
                    {
                        nextValue = linkIndex + 1;
                    }
                }
            }
            return Resources_Design.multifloorLinkNodeLabel + " " + nextValue;
        }

        private static void RemoveUnCompatibleLink(FloorViewModel floor, Link newLink, Domain domain)
        {
            // Deleting the core link and clearing the selection leave no half-built link behind.
            LinkDesigner.DeleteLink(domain, newLink);
            floor.SelectedLink = null;
        }


        private static FloorViewModel FindFloorViewModel(Domain floor, IEnumerable<FloorViewModel> floors)
        {
            // Matches by domain id. Returns null when no floor view model matches.
            return floors.FirstOrDefault(floorVM => floorVM.Floor.Id == floor.Id);
        }

        /// <summary>
        /// True when the link has at most two members.
        /// </summary>
        public static bool SelectAllLink(IFunction function, LinkViewModel parentLink)
        {
            //With one function input and one function output
            return parentLink.Members.Count <= 2;
        }


    }
}
