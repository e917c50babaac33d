/*
 * Handles the design canvas's pointer interactions: it hosts the drag-and-drop adorner, finishes
 * dragging a link extremity node, runs the multifloor link workflow, refreshes the parameters
 * panel on selection and draws the rubber-band selection box. A multifloor link is built across
 * several handlers that share fields. StartMultifloorLinkCreation records the first floor and its
 * root point, switches floors, draws newLine and subscribes the canvas handlers. Canvas_MouseMove
 * keeps hitConnector and the compatibility display current. HandleChannelClicked reads
 * hitConnector, calls LinkHelper.AddOrUpdateLink and tears the mode down. Rubber-band selection
 * runs across Grid_MouseDown, Grid_MouseMove and Grid_MouseUp, linked by the mouseDown flag and
 * the recorded press position.
 */
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Adorners;
using JaldeMex.Omega.Common.Controls.Toaster;
using JaldeMex.Omega.Configuration;
using AppSettings = JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.UI.Design.Controls;
using JaldeMex.Omega.UI.Design.Controls.LinkAutoConnect;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.Multifloor;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using JaldeMex.Omega.UI.Design.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using NLog;
using Point = System.Windows.Point;
using Cursors = System.Windows.Input.Cursors;
using Control = System.Windows.Controls.Control;
using Window = System.Windows.Window;
using Resources_Design = JaldeMex.Omega.UI.Design.Resources.Resources_Design;

namespace JaldeMex.Omega.UI.Design
{



	/// <summary>
	///     This partial class contains the drag'n drop, link creation and selection related code.
	/// </summary>
	public partial class DesignView : global::System.Windows.Controls.UserControl, JaldeMex.Omega.Common.Toolkit.IDragDropAdornerSupport
	{

		#region Public Methods

		/// <summary>
		///     Adds an adorner to the AdornerLayer.
		/// </summary>
		/// <param name="newAdorner"></param>
		public void AddAdorner(Adorner newAdorner)
		{
			// Only a DragDropAdorner is accepted; any other adorner throws before the layer is
			// touched, so the adorner field holds either a DragDropAdorner or null.
			var dragDropAdorner = newAdorner as DragDropAdorner;

			if (dragDropAdorner is null)
			{
				throw new NotSupportedException("Adorners that are not of type DragDropAdorner are not supported.");
			}

			// Keeping it in the field lets RemoveAdorner take it off the layer later without the
			// caller passing it back.
			adorner = dragDropAdorner;
			adornerLayer.Add(adorner);
		}

		/// <summary>
		///     Removes an adorner from the AdornerLayer.
		/// </summary>
		public void RemoveAdorner()
		{
			// After the first call the field is null, so further calls do nothing.
			if (adorner is not null)
			{
				adornerLayer.Remove(adorner);
			}

			adorner = null;
		}

		/// <summary>
		///     Gets the UIElement for inner Capture.
		/// </summary>
		/// <returns></returns>
		public UIElement GetUIElement()
		{
			// The view itself is the element used for mouse capture during a drag.
			return this;
		}

		#endregion

		#region Node Management (Drag'n drop + links Creation)
		/// <summary>
		/// Move the selected link extremity
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleNodeMouseUp(object sender, MouseButtonEventArgs e)
        {
            // On release, the dragged node's final position is checked against the floor plan; the
            // position recorded before the drag is passed so MoveNode can revert to it.
            MoveNode(nodeBeingDraggedOriginalPosition.X, nodeBeingDraggedOriginalPosition.Y, designViewModel.SelectedFloor.Floor);
            // Unhooking both handlers and releasing capture ends the drag; clearing the two fields
            // leaves no node marked as being dragged.
            nodeBeingDraggedControl.MouseMove -= HandleNodeMouseMove;
            nodeBeingDraggedControl.MouseUp -= HandleNodeMouseUp;
            nodeBeingDraggedControl.ReleaseMouseCapture();
            nodeBeingDraggedControl = null;
            nodeBeingDraggedVM = null;

            // Marking the event handled stops normal bubbling handlers, such as Grid_MouseUp, from
            // treating this release as a selection release.
            e.Handled = true;
        }

		/// <summary>
		/// Sets the new link extremity node coordinates in case of movement of the link extremity node
		/// </summary>
		/// <param name="oldPositionX"></param>
		/// <param name="oldPositionY"></param>
		/// <param name="floor">The floor on which the coordinates are saved</param>
		/// <returns></returns>
		private bool MoveNode(double oldPositionX, double oldPositionY, Welsaria.Omega.Core.Model.Domain floor)
        {
            // The result is true unless the new position falls outside the floor plan.
            bool State = true;

            // A one-point list is built because CheckPointsInsideFloorPlan takes a collection of
            // points.
            var pointList = new List<Point> { new Point(nodeBeingDraggedVM.X, nodeBeingDraggedVM.Y) };

            if (!CheckPointsInsideFloorPlan(pointList))
            {
                // Example: a node dragged from (10, 20) to a point outside the plan is set back to
                // (10, 20).
                nodeBeingDraggedVM.X = oldPositionX;
                nodeBeingDraggedVM.Y = oldPositionY;

                State = false;
            }

            // Coordinates are saved in both cases, so on rejection the restored position is what
            // gets stored for the given floor.
            nodeBeingDraggedVM.SaveCoordinates(floor);
            return State;
        }

		/// <summary>
		/// Create a multifloor link
		/// </summary>
		private void StartMultifloorLinkCreation()
		{
			// With fewer than two floors there is no other floor to link to, so creation mode is
			// torn down: compatibility display off, arrow cursor, channel creation mode off,
			// canvas handlers removed and the rubber line deleted.
			if (designViewModel.Floors.Count < 2)
			{
				DesignOptions.ShowCompatibility = false;
				DesignCanvas.Cursor = Cursors.Arrow;
				ProductChannelControl.MultifloorLinkCreationMode = false;
				DesignCanvas.MouseMove -= Canvas_MouseMove;
				DesignCanvas.MouseLeftButtonDown -= Canvas_MouseLeftButtonDown;
				DesignCanvas.RemoveHandler(ProductChannelControl.MouseClickEvent, new RoutedEventHandler(HandleChannelClicked));
				DesignCanvas.Children.Remove(newLine);
				newLine = null;
			}
			else
			{
				Point rootPointMultifloorGhostChannel;

				// With more than two floors the user picks the target floor in a modal dialog;
				// with exactly two the other floor is taken without asking.
				if (designViewModel.Floors.Count > 2)
				{
					var multifloorSwitchingControl = new MultifloorSwitchingControl(designViewModel);

					var modalDialogWindow = new ModalDialogWindow(Application.Current.MainWindow,
							multifloorSwitchingControl,
							withHeader: true,
							title: Resources_Design.tittleMultifloorSwitchingControl,
							DialogButtons.OkCancel,
							DialogIcon.NoIcon);


					// Giving the view model the window's Close method lets the dialog content
					// close its own window.
					multifloorSwitchingControl.ViewModel.CloseModal = modalDialogWindow.Close;

					_ = modalDialogWindow.ShowDialog(true);

					// On Ok, the root point and floor are recorded before SelectedFloor changes,
					// so they describe the floor the link starts from. Any other result runs the
					// same teardown and leaves.
					switch (multifloorSwitchingControl.ViewModel.ButtonResult)
					{
						case DialogButtonResult.Ok:
							rootPointFirstFloor = GetMultifloorRootPoint();
							firstFloor = designViewModel.SelectedFloor;
							designViewModel.SelectedFloor = multifloorSwitchingControl.ViewModel.SelectedFloor;
							break;

						default:
							DesignOptions.ShowCompatibility = false;
							DesignCanvas.Cursor = Cursors.Arrow;
							ProductChannelControl.MultifloorLinkCreationMode = false;
							DesignCanvas.MouseMove -= Canvas_MouseMove;
							DesignCanvas.MouseLeftButtonDown -= Canvas_MouseLeftButtonDown;
							DesignCanvas.RemoveHandler(ProductChannelControl.MouseClickEvent, new RoutedEventHandler(HandleChannelClicked));
							DesignCanvas.Children.Remove(newLine);
							newLine = null;
							return;
					}
				}
				else // case count = 2
				{
					// Example: with floors A and B and A selected, A becomes firstFloor and B
					// becomes the selected floor.
					rootPointFirstFloor = GetMultifloorRootPoint();
					firstFloor = designViewModel.SelectedFloor;
					designViewModel.SelectedFloor = designViewModel.Floors.Where(f => f != firstFloor).FirstOrDefault();
				}

				// On the target floor, leftover link selection and compatibility highlighting are
				// cleared before drawing starts.
				designViewModel.SelectedFloor.UnSelectAllLink();
				designViewModel.SelectedFloor.DisableLinkMemberCompatibility();
				DesignCanvas.Cursor = Cursors.Pen;

				var multifloorChannelVM = designViewModel.MultifloorChannelVM;
				// The centre of the multifloor channel control in canvas coordinates becomes the
				// start of the rubber line; a 40 by 20 control gives local point (20, 10) before
				// the transform.
				rootPointMultifloorGhostChannel = MultifloorChannelControl.TransformToAncestor(DesignCanvas).Transform(new Point(MultifloorChannelControl.ActualWidth / 2.0, MultifloorChannelControl.ActualHeight / 2.0));

				// Computed after SelectedFloor has changed, while rootPointFirstFloor was computed
				// before the change.
				rootPointSecondFloor = GetMultifloorRootPoint();

				// Without a multifloor channel view model, no link is started and no handlers are
				// hooked.
				if (multifloorChannelVM != null)
				{
					// A fresh LinkViewModel becomes the selected link on the target floor and gets
					// its multifloor node name from the default building.
					designViewModel.SelectedFloor.SelectedLink = new LinkViewModel
					{
						Opacity = designViewModel.SelectedFloor.SelectedLinkOpacityForFloor
					};

					designViewModel.SelectedFloor.SelectedLink.ComputeMultifloorLinkNodeName(designViewModel.DefaultBuilding);
					startPoint = rootPointMultifloorGhostChannel;

					// Any earlier line is removed first, so the canvas holds one rubber line at
					// most.
					DesignCanvas.Children.Remove(newLine);
					// The line starts with zero length; Canvas_MouseMove moves its second end to
					// follow the pointer.
					newLine = new Line
					{
						Stroke = Brushes.Black,
						StrokeThickness = 1,
						X1 = startPoint.X,
						Y1 = startPoint.Y,
						X2 = startPoint.X,
						Y2 = startPoint.Y,
					};
					_ = DesignCanvas.Children.Add(newLine);
					Panel.SetZIndex(newLine, 0);
					ProductChannelControl.MultifloorLinkCreationMode = true;
					DesignCanvas.MouseMove += Canvas_MouseMove;
					DesignCanvas.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;
					// The channel click is a routed event, so registering it on the canvas catches
					// clicks from every channel control inside it. Each teardown removes what is
					// added here.
					DesignCanvas.AddHandler(ProductChannelControl.MouseClickEvent, new RoutedEventHandler(HandleChannelClicked));
				}
			}



		}


		private Point GetMultifloorRootPoint()
		{
			// The canvas position is divided by the zoom and twice the control's size, also
			// divided by the zoom, is added. Example: Left 200, ActualWidth 30, Zoom 2 gives 100 +
			// 30 = 130.
			var rootPointX = (Canvas.GetLeft(MultifloorChannelControl) / DesignOptions.Zoom) + (MultifloorChannelControl.ActualWidth * 2 / DesignOptions.Zoom);
			var rootPointY = (Canvas.GetTop(MultifloorChannelControl) / DesignOptions.Zoom) + (MultifloorChannelControl.ActualHeight * 2 / DesignOptions.Zoom);
			return new Point(rootPointX, rootPointY);
		}

		private void Canvas_MouseLeftButtonDown(object sender, MouseEventArgs e)
		{
			// When DesignOptions.CanDraw is false, a left click on the canvas cancels multifloor
			// creation with the usual teardown; when it is true the click is ignored here.
			if (!DesignOptions.CanDraw)
			{
				DesignOptions.ShowCompatibility = false;
				DesignCanvas.Cursor = Cursors.Arrow;
				ProductChannelControl.MultifloorLinkCreationMode = false;
				DesignCanvas.MouseMove -= Canvas_MouseMove;
				DesignCanvas.MouseLeftButtonDown -= Canvas_MouseLeftButtonDown;
				DesignCanvas.RemoveHandler(ProductChannelControl.MouseClickEvent, new RoutedEventHandler(HandleChannelClicked));
				DesignCanvas.Children.Remove(newLine);
				newLine = null;
			}
		}

		private void Canvas_MouseMove(object sender, MouseEventArgs e)
		{
			// Work happens only under the same CanDraw condition; compatibility is reset on every
			// move and then computed again for whatever is under the pointer.
			if (!DesignOptions.CanDraw)
			{
				designViewModel.SelectedFloor.DisableLinkMemberCompatibility();
				DesignOptions.ShowCompatibility = true;

				// InputHitTest returns the topmost input element at the pointer; its shape type
				// and DataContext decide the candidate target.
				var hit = DesignCanvas.InputHitTest(Mouse.GetPosition(DesignCanvas)) as DependencyObject;

				// Rectangles are channel connectors. The multifloor channel is recorded without a
				// check, while an ordinary channel has its parent device checked against
				// firstMember.
				if (hit is Rectangle)
				{
					if (((Rectangle)hit).DataContext is MultifloorChannelViewModel)
					{
						hitConnector = hit as Rectangle;
					}
					else if (((Rectangle)hit).DataContext is ChannelViewModel)
					{
						hitConnector = hit as Rectangle;
						ProductViewModel parentDevice = ((ChannelViewModel)hitConnector.DataContext).ParentDevice;
						LinkHelper.CheckLinkMemberCompatibility(firstMember, parentDevice, null, designViewModel.SelectedFloor.Links);
					}
				}
				else if (hit is Ellipse)
				{
					// An ellipse bound to a LinkViewModel is a link extremity node, so the link,
					// not a device, is passed for the compatibility check.
					if (((Ellipse)hit).DataContext is LinkViewModel)
					{
						hitConnector = hit as Ellipse;
						LinkViewModel linkViewModel = hitConnector.DataContext as LinkViewModel;
						//In the case of Multifloor Link we can't connect a Link on a floor to a channel on another floor.
						LinkHelper.CheckLinkMemberCompatibility(firstMember, null, linkViewModel, designViewModel.SelectedFloor.Links);
					}
				}
				else if (hit is Image)
				{
					// A product image only drives the compatibility display; hitConnector is
					// cleared, so clicking the image creates nothing.
					hitConnector = null;
					if (((FrameworkElement)hit).DataContext is ProductIconRepresentation)
					{
						ProductIconRepresentation product = ((FrameworkElement)hit).DataContext as ProductIconRepresentation;
						LinkHelper.CheckLinkMemberCompatibility(firstMember, product.Parentdevice, null, designViewModel.SelectedFloor.Links);
					}
					if (((Image)hit).DataContext is ProductViewModel)
					{
						ProductViewModel product = ((Image)hit).DataContext as ProductViewModel;
						LinkHelper.CheckLinkMemberCompatibility(firstMember, product, null, designViewModel.SelectedFloor.Links);
					}
				}
				else
				{
					// Any other element clears the target, so a click there cancels the link.
					hitConnector = null;
				}
				if (newLine is not null)
				{
					// The rubber line's free end tracks the pointer in canvas coordinates.
					endPoint = Mouse.GetPosition(DesignCanvas);

					newLine.X2 = endPoint.X;
					newLine.Y2 = endPoint.Y;
				}
			}
		}

		private void HandleChannelClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				// Compatibility display and cursor are reset first, whatever the outcome below.
				DesignOptions.ShowCompatibility = false;
				DesignCanvas.Cursor = Cursors.Arrow;


				ChannelViewModel cvm = null;

				bool isMultifloorLinkCreated = false;

				// The target comes from the last value Canvas_MouseMove stored, not from the
				// clicked element itself.
				if (hitConnector is not null)
				{
					if (hitConnector is Rectangle)
					{
						if (hitConnector.DataContext is MultifloorChannelViewModel)
						{
							//It's not possible to create link from another floor to the multifloor channel
							//This check is also done on channel level => no need for other workflow management
							Console.WriteLine("HACK_NGN : not possible to create a link from another floor to the multifloor channel => check user behavior is correct");
							// This return comes before any teardown, so creation mode and the
							// canvas handlers stay active.
							return;
						}
						else if (hitConnector.DataContext is ChannelViewModel)
						{
							cvm = hitConnector.DataContext as ChannelViewModel;
						}
					}

					if (hitConnector is Ellipse)
					{
						// For a link node, the channel stays firstMember and the hovered link
						// becomes the selected link; the flag tells AddOrUpdateLink it is joining
						// an existing link.
						isMultifloorLinkCreated = true;
						cvm = firstMember;
						LinkViewModel selectedLinkOnOtherFloor = hitConnector.DataContext as LinkViewModel;
						designViewModel.SelectedFloor.SelectedLink = selectedLinkOnOtherFloor;
					}
				}

				// Only the rubber line is removed on this path; the handlers and creation mode
				// stay in place.
				if (hitConnector is null || cvm is null) //The link is not valid, we cancel its creating.
				{
					DesignCanvas.Children.Remove(newLine);
					newLine = null;
					return;
				}

				secondMember = cvm; //even if it's not the second member, the cvm is sorted later: the FirstMemberexternal filed on LinkViewModel permits to reoriente the link.

				// Both ends on the same floor are rejected with an error dialog and a full
				// teardown.
				if (designViewModel.SelectedFloor == firstFloor)
				{
					_ = ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
						Resources_Design.msgErrorCreateMultiFloorLinkOnSameFloor,
						withHeader: true,
						Resources_Design.errorModalTitle,
						DialogButtons.Ok,
						DialogIcon.Error);
					CleanStateChannelClicked();
					return;
				}

				// Both floors and both root points are passed. A compatibility warning comes back
				// through the out parameter and is shown as an informational toast without
				// stopping the link.
				LinkHelper.AddOrUpdateLink(designViewModel.DefaultBuilding, firstFloor, firstMember, secondMember, rootPointFirstFloor, isMultifloorLinkCreated, out string compatibilityWarning, designViewModel.SelectedFloor, rootPointSecondFloor);
				if (!string.IsNullOrEmpty(compatibilityWarning))
				{
					_ = toasterWindow.NewToast(Criticity.Info, compatibilityWarning, Resources_Design.titleWarning);
				}
				//After creating the link we return on the firlst floor.
				designViewModel.SelectedFloor = firstFloor;

				CleanStateChannelClicked();
			}
			catch (Exception exc)
			{
				// On any exception the error is logged, firstMember is cleared, creation mode is
				// torn down and an error dialog is shown.
				logger.Error(exc, "Exception in HandleChannelClicked: {0}", exc);
				firstMember = null;
				CleanStateChannelClicked();
				_ = ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
						Resources_Design.msgErrorCreateLink,
						withHeader: true,
						Resources_Design.errorModalTitle,
						DialogButtons.Ok,
						DialogIcon.Error);
			}
		}

		/// <summary>
		/// Shared teardown for the success and same-floor paths. RemoveHandler with a new delegate
		/// instance still works because delegates compare equal when target and method match.
		/// </summary>
		private void CleanStateChannelClicked()
		{
			DesignOptions.ShowCompatibility = false;
			ProductChannelControl.MultifloorLinkCreationMode = false;
			DesignCanvas.MouseMove -= Canvas_MouseMove;
			DesignCanvas.MouseLeftButtonDown -= Canvas_MouseLeftButtonDown;
			DesignCanvas.RemoveHandler(ProductChannelControl.MouseClickEvent, new RoutedEventHandler(HandleChannelClicked));
			DesignCanvas.Cursor = Cursors.Arrow;
			DesignCanvas.Children.Remove(newLine);
			newLine = null;
		}
		#endregion
		#region Items Management (Selection + parameters + Zone's products)

		/// <summary>
		/// Updates the displayed Items on the floor
		/// </summary>
		/// <param name="newSelectedItem"></param>
		/// <param name="channelClicked"></param>
		/// <param name="parentLink"></param>
		private void UpdateSelectedItem(SelectableItem? newSelectedItem = null, LinkViewModel? parentLink = null, ChannelViewModel? channelClicked = null)
		{
			// Outside scene mode the floor filtering is rerun on every selection change.
			if (!DesignOptions.SceneMode)
				designViewModel.Filtering();

			(ParametersContent.Content as ProductParametersViewModel)?.UnsubscribeEvents();
			// The old parameters view model is unsubscribed before being dropped, so it stops
			// reacting to events.
			ParametersContent.Content = null;

			// The modifier tests use exact equality: Shift alone or Control alone counts, but
			// Shift+Control together does not, unless the selection toggle is checked.
			bool multiSelection = (Keyboard.Modifiers == ModifierKeys.Shift 
				|| Keyboard.Modifiers == ModifierKeys.Control
				|| SelectionButton.IsChecked.Value);

			// The floor updates its own selection state; false is passed here, while rubber-band
			// selection passes true.
			designViewModel.SelectedFloor?.UpdateSelectedItemOnFloor(newSelectedItem, parentLink, multiSelection, false);

			ProductParametersViewModel ppvm = null;
			ProductViewModel? productSelected = newSelectedItem as ProductViewModel;

			bool isChannelSelected = false;

			// A parameters view model is built only for a single selected product.
			if (productSelected is not null && !multiSelection)
			{
				if (productSelected.Channels.Count > 0)
				{
					// Every channel is cleared first, so at most the clicked channel ends up
					// selected, and only when the product has a Device.
					productSelected.Channels.ToList().ForEach(c => c.IsSelected = false);
					if (channelClicked is not null && productSelected.Device is not null)
					{
						productSelected.Channels.ToList().Where(c => c == channelClicked).FirstOrDefault().IsSelected = true;
						isChannelSelected = true;
					}
				}

				ppvm = new ProductParametersViewModel(productSelected, designViewModel.SelectedFloor);
			}

			if (ppvm is not null)
			{
				ParametersContent.Content = ppvm;

				// Passing the clicked channel makes the parameters view open on that channel.
				if (isChannelSelected && channelClicked is not null && ppvm.ChannelSelectionChanged.CanExecute(channelClicked))
				{
					ppvm.ChannelSelectionChanged.Execute(channelClicked);
				}

				ParametersMenuButton.IsChecked = true;
			}
			else if (newSelectedItem is ChannelViewModel
				&& (ConfigSettings.IsIntegratorVersion || AppSettings.KonamiCode.Instance.IsAdmin))
			{
				// A selected channel shows its parent link in the panel, but only in the
				// integrator version or for an admin.
				ParametersContent.Content = parentLink;
				ParametersMenuButton.IsChecked = true;
			}
			else if (newSelectedItem is null && parentLink is not null)
			{
				// A link chosen with no item shows the link in the panel.
				ParametersMenuButton.IsChecked = true;
				ParametersContent.Content = parentLink;
			}
			else
			{
				// Always close the parameter popup when there is no item selected (like the Word Pad does when removing a table).
				if (!DesignOptions.SceneMode)
					ParametersMenuButton.IsChecked = false;
			}
		}

		private void UpdateSelectedItem(UpdateSelectedItemEventMessage message)
		{
			// Adapts the message to the optional arguments: Product is the selected item, then
			// Link, then Channel.
			UpdateSelectedItem(message.Product, message.Link, message.Channel);
			return;
		}

		private void FloorViewModel_OnEmptyAndCloseParametersPanel()
		{
			// Clears and closes the parameters panel.
			ParametersContent.Content = null;
			ParametersMenuButton.IsChecked = false;
		}

		#endregion

		#region Selection Management


		private void StartSelection(object sender, RoutedEventArgs e)
		{
			// Entering selection mode clears all selection and unchecks both zone creation
			// toggles, so only one mode is active.
			DesignCanvas.Cursor = Cursors.Hand;
			designViewModel.SelectedFloor.UnselectItems();
			designViewModel.SelectedFloor.UnSelectAllLink();

			ZoneRCreationButton.IsChecked = false;
			ZonePCreationButton.IsChecked = false;
		}

		private void StopSelection(object sender, RoutedEventArgs e)
		{
			DesignCanvas.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Called when "Mouse Down" on "Grid".
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// e.Source is the element that raised the event in this tree; OriginalSource is the
			// innermost element hit, where a Border is taken as the background image.
			FrameworkElement source = (FrameworkElement)e.Source;
			object originalSource = e.OriginalSource;

			bool isProduct = source.DataContext is ProductViewModel;
			bool isZone = source.DataContext is ZoneViewModel;
			bool isOnBackgroundImage = originalSource is Border;

			// A rubber band starts only in selection mode and only on empty canvas, not on a
			// product, a zone or the background image.
			if (SelectionButton.IsChecked.Value && !isProduct && !isZone && !isOnBackgroundImage)
			{

				designViewModel.SelectedFloor.UnselectItems();
				designViewModel.SelectedFloor.UnSelectAllLink();

				mouseDown = true;
				mouseDownPosX = e.GetPosition(DesignCanvas).X;
				mouseDownPosY = e.GetPosition(DesignCanvas).Y;
				// Capturing the mouse keeps move and up events coming to the canvas even if the
				// pointer leaves it.
				DesignCanvas.CaptureMouse();

				// The box starts at the press point with zero size.
				Canvas.SetLeft(SelectionBox, mouseDownPosX);
				Canvas.SetTop(SelectionBox, mouseDownPosY);
				SelectionBox.Width = 0;
				SelectionBox.Height = 0;
				SelectionBox.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Called when "Mouse Move" on "Grid".
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Grid_MouseMove(object sender, MouseEventArgs e)
		{
			if (mouseDown)
			{
				if (SelectionButton.IsChecked.Value)
				{
					// When the mouse is held down, reposition the drag selection box.
					double mouseCurrentPosX = e.GetPosition(DesignCanvas).X;
					double mouseCurrentPosY = e.GetPosition(DesignCanvas).Y;

					// The box is normalised so width and height stay positive. Example: pressing
					// at X = 100 and moving to 60 gives Left 60 and Width 40.
					if (mouseDownPosX < mouseCurrentPosX)
					{
						Canvas.SetLeft(SelectionBox, mouseDownPosX);
						SelectionBox.Width = mouseCurrentPosX - mouseDownPosX;
					}
					else
					{
						Canvas.SetLeft(SelectionBox, mouseCurrentPosX);
						SelectionBox.Width = mouseDownPosX - mouseCurrentPosX;
					}

					if (mouseDownPosY < mouseCurrentPosY)
					{
						Canvas.SetTop(SelectionBox, mouseDownPosY);
						SelectionBox.Height = mouseCurrentPosY - mouseDownPosY;
					}
					else
					{
						Canvas.SetTop(SelectionBox, mouseCurrentPosY);
						SelectionBox.Height = mouseDownPosY - mouseCurrentPosY;
					}
				}
			}
		}


		/// <summary>
		/// Called when "Mouse Up" on "Grid".
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (SelectionButton.IsChecked.Value && mouseDown)
			{
				// When the mouse is released, capture everything that is currently in the drag selection box.
				mouseDown = false;

				// The box is hidden but keeps its last position and size, which the containment
				// test below still reads.
				DesignCanvas.ReleaseMouseCapture();
				SelectionBox.Visibility = Visibility.Collapsed;

				ObservableCollection<SelectableItem> SelectionInitial = GetEverythingOnCanvas();
				// The box is turned into points in the same coordinates as the items' X and Y.
				IList<Point> userSelection = GetPhysicalPointsForGraphicalRectangle(SelectionBox);

				foreach (SelectableItem selectableItem in SelectionInitial)
				{
					Point selectedItemPoint = new Point(selectableItem.X, selectableItem.Y);
					ObservableCollection<Point> zonePoints;

					// Put the main point in a collection in order to test if a zone's point is included in the collection
					List<Point> onePointList = new List<Point>();
					onePointList.Add(selectedItemPoint);

					// If selected object is a polygon, use it's first point
					if (selectableItem is ZoneViewModel zoneItem)
					{
						// Zones are tested by their own points, and a polygon zone uses its first
						// vertex instead of X and Y as its reference point.
						zonePoints = zoneItem.Points;
						if (zoneItem.ShapeType == ZoneShapeType.Polygon)
						{
							selectedItemPoint = zoneItem.Points.FirstOrDefault();
						}
					}
					else
					{
						// Other items are tested as a single point.
						zonePoints = new ObservableCollection<Point>(onePointList);
					}

					// An item is selected only when its reference point lies inside the box and
					// PointCollectionsOverlap reports no overlap between the box and the item's
					// points.
					bool intersect = DesignZoneHelper.PointCollectionsOverlap(userSelection, zonePoints);

					if (DesignZoneHelper.IsPointInsidePolygone(userSelection, selectedItemPoint) && !intersect)
					{
						selectableItem.IsSelected = true;
						// True for multi-selection makes each item add to the selection rather
						// than replace it.
						designViewModel.SelectedFloor.UpdateSelectedItemOnFloor(selectableItem, null, true, true);
					}
				}
			}
		}

		/// <summary>
		/// Gets every selectable item of the selected floor.
		/// </summary>
		/// <returns></returns>
		ObservableCollection<SelectableItem> GetEverythingOnCanvas()
		{
			// Union drops duplicates by default equality and keeps first-seen order: floor links,
			// products and zones, then each zone's products, subzones and subzone products.
			ObservableCollection<SelectableItem> items = new ObservableCollection<SelectableItem>();

			// Each step builds a new collection, so the result is detached from the floor's own
			// collections.
			items = new ObservableCollection<SelectableItem>(items.Union(designViewModel.SelectedFloor.Links));
			items = new ObservableCollection<SelectableItem>(items.Union(designViewModel.SelectedFloor.Products));
			items = new ObservableCollection<SelectableItem>(items.Union(designViewModel.SelectedFloor.Zones));

			// Pay attention to the order, keep the highest level before the lowest order
			foreach (ZoneViewModel zoneVM in designViewModel.SelectedFloor.Zones)
			{
				// Products
				items = new ObservableCollection<SelectableItem>(items.Union(zoneVM.Products));
				items = new ObservableCollection<SelectableItem>(items.Union(zoneVM.SubZones));

				// Products
				foreach (ZoneViewModel innerZoneVM in zoneVM.SubZones)
				{
					items = new ObservableCollection<SelectableItem>(items.Union(innerZoneVM.Products));
				}
			}
			return items;
		}

		/// <summary>
		/// Shortcut alert : Selects everything on the canvas
		/// </summary>
		private void SelectEverythingOnCanvas()
		{
			ObservableCollection<SelectableItem> items;

			// Without a selected floor nothing happens.
			if (designViewModel.SelectedFloor is not null)
			{
				items = GetEverythingOnCanvas();
				// The floor's selection is replaced with a fresh collection, and then each item is
				// flagged as selected.
				designViewModel.SelectedFloor.SelectedItems = items;

				foreach (SelectableItem item in designViewModel.SelectedFloor.SelectedItems)
				{
					item.IsSelected = true;
				}
			}
		}
		#endregion
	}
}
