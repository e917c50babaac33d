/*
 * Lets the user draw new zones on the selected floor's canvas, either as a dragged rectangle or as
 * a polygon of clicked points, and checks zone moves and resizes raised by zone controls. Drawing
 * works by attaching and detaching mouse handlers on DesignCanvas: StartDrawPolygon attaches the
 * polygon handlers, closing a polygon attaches Canvas_MouseUp, and StopDrawPolygon and
 * Canvas_MouseUp detach them again. Shared fields carry the shape in progress from one event to
 * the next: startPoint, endPoint, the preview rectangle or line, the clicked polygon points and
 * the finished flag. Canvas shapes are in zoomed pixels, while zones are compared and stored after
 * dividing by DesignOptions.Zoom, so each check converts before it calls into the floor view
 * model. Rejected shapes or moves end in an error toast, and the catalog and scenes buttons switch
 * scene mode and record the open side panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.Geometry;
using JaldeMex.Omega.UI.Design.Controls;

using JaldeMex.Omega.Common.Controls.Toaster;
using JaldeMex.Omega.UI.Design.Resources;

namespace JaldeMex.Omega.UI.Design
{
    public partial class DesignView : UserControl, IDragDropAdornerSupport
    {
        /// <summary>
        /// Enters polygon drawing only while a floor is selected and scene mode is off; otherwise
        /// the click does nothing.
        /// </summary>
        private void StartDrawPolygon(object sender, RoutedEventArgs e)
        {
            if (designViewModel.SelectedFloor != null && !DesignOptions.SceneMode)
            {
                toasterWindow.NewToast(Criticity.Informative, Resources_Design.txtShiftForStraightLines, Resources_Design.titleZoneTip);
                SelectionButton.IsChecked = false;
                ZoneRCreationButton.IsChecked = false; 
                DesignOptions.CanDraw = true;
                // With modeRectangle false, the next Canvas_MouseUp takes its polygon branch.
                this.modeRectangle = false;
                DesignCanvas.Cursor = Cursors.Cross;
                // The toolbar stays disabled for the whole drawing session and is enabled again in
                // StopDrawPolygon.
                EnableDisableMenuToolbar(false);

                // Rectangle handlers are removed first so that switching from rectangle drawing
                // does not leave two mouse-down handlers on the canvas. Removing a handler that
                // was never attached does nothing in C#. Canvas_MouseUp is removed too, because it
                // is attached again only when a polygon closes in CanvasPolygon_MouseDown.
                DesignCanvas.MouseUp -= this.Canvas_MouseUp;
                DesignCanvas.MouseLeftButtonDown -= this.CanvasRectangle_MouseDown;
                DesignCanvas.MouseMove -= this.CanvasRectangle_MouseMove;

                DesignCanvas.MouseLeftButtonDown += this.CanvasPolygon_MouseDown;
                DesignCanvas.MouseMove += this.CanvasPolygon_MouseMove;
                DesignCanvas.MouseLeave += this.Canvas_MouseLeave;
            }
        }

        /// <summary>
        /// Leaves drawing mode from any state. An unfinished polygon loses its preview lines and
        /// collected points, while a closed polygon's state is left for Canvas_MouseUp to handle.
        /// </summary>
        private void StopDrawPolygon(object sender, RoutedEventArgs e)
        {
            DesignOptions.CanDraw = false;
            DesignCanvas.Cursor = null;
            if (designViewModel.SelectedFloor != null)
            {
                designViewModel.SelectedFloor.UnselectItems();
            }

            if (!polygonFinished)
            {
                // ToList takes a snapshot, so removing children does not change the collection
                // while it is being enumerated, which would throw. Every Line child of the canvas
                // is removed, not only the preview lines.
                foreach (var line in DesignCanvas.Children.OfType<Line>().ToList())
                {
                    DesignCanvas.Children.Remove(line);
                }
                newPolygonPoints = null;
            }
            EnableDisableMenuToolbar(true);
            // Both zone creation buttons are enabled again, whichever mode was active.
            ZoneRCreationButton.IsEnabled = true;
            ZonePCreationButton.IsEnabled = true;

            DesignCanvas.MouseUp -= this.Canvas_MouseUp;
            DesignCanvas.MouseLeftButtonDown -= this.CanvasPolygon_MouseDown;
            DesignCanvas.MouseMove -= this.CanvasPolygon_MouseMove;
            DesignCanvas.MouseLeave -= this.Canvas_MouseLeave;

        }

        /// <summary>
        /// Switches the catalog, scenes, building, parameters and delete controls together, so none
        /// of them can be used while a shape is being drawn.
        /// </summary>
        private void EnableDisableMenuToolbar(bool isEnabled)
        {
            this.CatalogMenuButton.IsEnabled = isEnabled;
            this.ProductCatalog.IsEnabled = isEnabled;
            this.ScenesMenuButton.IsEnabled = isEnabled;
            this.BuildingComboBox.IsEnabled = isEnabled;
            this.ParametersMenuButton.IsEnabled = isEnabled;
            this.Parameters.IsEnabled = isEnabled;
            this.DeleteButton.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Starts a rectangle at the press point and clears the current selection first. Width and
        /// Height are left unset, which is NaN in WPF, until CanvasRectangle_MouseMove sizes the
        /// rectangle. Canvas_MouseUp therefore treats NaN as a click without a drag.
        /// </summary>
        private void CanvasRectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DesignOptions.CanDraw)
            {
                this.UpdateSelectedItem(null, null, null);
                startPoint = e.GetPosition(DesignCanvas);

                selectedRectangle = new Rectangle
                {
                    Stroke = (Brush)Application.Current.TryFindResource("SEColor_SkyBlue"),
                    StrokeThickness = 5,
                    Focusable = true
                };
                Canvas.SetLeft(selectedRectangle, startPoint.X);
                Canvas.SetTop(selectedRectangle, startPoint.Y);

                DesignCanvas.Children.Add(this.selectedRectangle);
            }

        }

        private void CanvasRectangle_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.DesignOptions.CanDraw)
            {
                // Moves made without the left button held, or made before a rectangle was started,
                // are ignored.
                if (e.LeftButton != MouseButtonState.Pressed || this.selectedRectangle == null) { return; }

                var newPoint = e.GetPosition(DesignCanvas);
                // The rectangle is normalised so that dragging up or to the left also works. Start
                // (100,80) with the pointer at (40,120) gives left 40, top 80, width 60 and height
                // 40.
                double x = Math.Min(newPoint.X, this.startPoint.X);
                double y = Math.Min(newPoint.Y, this.startPoint.Y);
                double w = Math.Max(newPoint.X, this.startPoint.X) - x;
                double h = Math.Max(newPoint.Y, this.startPoint.Y) - y;
                selectedRectangle.Width = w;
                selectedRectangle.Height = h;
                Canvas.SetLeft(selectedRectangle, x);
                Canvas.SetTop(selectedRectangle, y);

                // The position is taken relative to ContainerGrid, because AutoScroll measures its
                // bands from the grid's edges and the side panels.
                Point absoluteGrid = e.GetPosition(ContainerGrid);
                AutoScroll(absoluteGrid.X, absoluteGrid.Y);
            }
        }

        /// <summary>
        /// Selects the clicked zone only when nothing is being drawn and neither scene mode nor
        /// solution mode is on. isZoneSelected records that a zone, and not another item, is
        /// selected.
        /// </summary>
        private void HandleZoneClicked(object sender, RoutedEventArgs e)
        {
            var communiqueArgs = (ZoneClickedEventArgs)e;
            if(!DesignOptions.CanDraw && !DesignOptions.SceneMode && !DesignOptions.SolutionMode)
            {
                this.UpdateSelectedItem(communiqueArgs.Zone, null, null);
                this.isZoneSelected = true;
            }
        }

        /// <summary>
        /// Scrolls the Workspace by 20 px for each call while the pointer sits in a band near an
        /// edge, so the scrolling speed follows the rate of mouse events.
        /// </summary>
        private void AutoScroll(double horizontalPos, double verticalPos)
        {
            // This is the width of the left side panel: the scenes panel if it is open, else the
            // catalog if it is open, else 0.
            var catalogWidth = ScenesMenuButton.IsChecked == true ? Scenes.ActualWidth
                 : CatalogMenuButton.IsChecked == true ? ProductCatalog.ActualWidth : 0;
            var propWidth = ParametersMenuButton.IsChecked == true ? Parameters.ActualWidth : 0;

            // Horizontal scrolling is armed only after the pointer has been more than 50 px right
            // of the left panel, so a drag that starts over or near the panel does not scroll at
            // once. With catalogWidth 300, arming needs x > 350. After that, x 320 scrolls left,
            // and x beyond ActualWidth minus propWidth minus 50 scrolls right.
            if (horizontalPos > 50 + catalogWidth)
            {
                canMoveMapHorizontallyWhileDragging = true;
            }

            if (canMoveMapHorizontallyWhileDragging)
            {
                if (horizontalPos < 50 + catalogWidth && horizontalPos > catalogWidth)
                {
                    this.Workspace.ScrollToHorizontalOffset(this.Workspace.HorizontalOffset - 20);
                }
                else if (horizontalPos > this.ContainerGrid.ActualWidth - propWidth - 50)
                {
                    this.Workspace.ScrollToHorizontalOffset(this.Workspace.HorizontalOffset + 20);
                }
            }

            // Moving the pointer over the left panel disarms horizontal scrolling, and it stays
            // off until the pointer passes the 50 px band again.
            if (canMoveMapHorizontallyWhileDragging && horizontalPos < catalogWidth)
            {
                canMoveMapHorizontallyWhileDragging = false;
            }

            // Vertical scrolling has no arming step. A pointer between 50 and 60 px from the top
            // scrolls up, and one within 60 px of the bottom scrolls down. Positions of 50 or less
            // do nothing.
            if (verticalPos > 50)
            {
                if (verticalPos < 60)
                {
                    this.Workspace.ScrollToVerticalOffset(this.Workspace.VerticalOffset - 20);
                }
                else if (verticalPos > this.ContainerGrid.ActualHeight - 60)
                {
                    this.Workspace.ScrollToVerticalOffset(this.Workspace.VerticalOffset + 20);
                }
            }
        }

        /// <summary>
        /// Checks a rectangular resize in three steps: the four corners must lie on the floor plan,
        /// the area must be large enough, and then the floor must accept it. The corners run
        /// clockwise from the top-left. X 10, Y 20, Width 30 and Height 40 give (10,20), (40,20),
        /// (40,60) and (10,60).
        /// </summary>
        private void HandleZoneRectResized(object sender, EventArgs e)
        {
            var communiqueArgs = (ZoneRectResizedEventArgs)e;

            var points = new List<Point>
            {
                new Point(communiqueArgs.X, communiqueArgs.Y),
                new Point(communiqueArgs.X + communiqueArgs.Width, communiqueArgs.Y),
                new Point(communiqueArgs.X + communiqueArgs.Width, communiqueArgs.Y + communiqueArgs.Height),
                new Point(communiqueArgs.X, communiqueArgs.Y + communiqueArgs.Height)
            };

            bool canResize = CheckPointsInsideFloorPlan(points);
            //checking if the area of the new zone is smaller than 1000
            double area = communiqueArgs.Width * communiqueArgs.Height;
            // The explicit IsNaN tests are what reject a NaN size, since a NaN area makes the
            // comparison false. The minimum grows with zoom, because the threshold is
            // minZoneSurface multiplied by Zoom.
            if (double.IsNaN(communiqueArgs.Width) || double.IsNaN(communiqueArgs.Height) || area < minZoneSurface * this.DesignOptions.Zoom)
            {
                canResize = false;
            }

            if (canResize)
            {
                // The floor view model has the final say, and a refusal there gives the same toast
                // as the checks above.
                canResize = designViewModel.SelectedFloor.ResizeZoneIfPossible(designViewModel.SelectedFloor.SelectedZone, communiqueArgs.X, communiqueArgs.Y, communiqueArgs.Width, communiqueArgs.Height);
            }

            if (!canResize)
            {
                toasterWindow.NewToast(Criticity.Error, Resources_Design.txtMovementZoneExplanation, Resources_Design.titleMovementImpossible);
            }
        }

        /// <summary>
        /// Same flow as the rectangular resize, but with the points given as they are and no
        /// minimum-area test.
        /// </summary>
        private void HandleZonePolyResized(object sender, EventArgs e)
        {
            var communiqueArgs = (ZonePolyResizedEventArgs)e;
           
            bool canResize = CheckPointsInsideFloorPlan(communiqueArgs.Points);

            if (canResize)
            {
                canResize = designViewModel.SelectedFloor.ResizeZoneIfPossible(designViewModel.SelectedFloor.SelectedZone, communiqueArgs.Points);
            }

            if (!canResize)
            {
                toasterWindow.NewToast(Criticity.Error, Resources_Design.txtMovementZoneExplanation, Resources_Design.titleMovementImpossible);
            }
        }

        private void HandleZoneMoved(object sender, EventArgs e)
        {
            // Zone moves are ignored in scene mode. Otherwise the offset from the event is applied
            // to the floor's selected zone.
            if (this.DesignOptions.SceneMode) return;

            var communiqueArgs = (ZoneMovedEventArgs)e;

            MoveZone(designViewModel.SelectedFloor.SelectedZone, communiqueArgs.X, communiqueArgs.Y);
        }

        private void MoveZone(ZoneViewModel zone, double moveX, double moveY)
        {
            // The translated points go into a new list, and only MoveZoneIfPossible applies the
            // move. For example, (5,5) moved by (10,-3) becomes (15,2).
            IList<Point> newPoints = new List<Point>();

            foreach (var point in zone.Points)
            {
                Point newPoint = new Point(point.X + moveX, point.Y + moveY);
                newPoints.Add(newPoint);
            }
            bool canBeMoved = CheckPointsInsideFloorPlan(newPoints);

            if (canBeMoved)
            {
                //force the zone's move
                canBeMoved = designViewModel.SelectedFloor.MoveZoneIfPossible(zone, moveX, moveY, false, true);
            }

            if (!canBeMoved)
            {
                toasterWindow.NewToast(Criticity.Error, Resources_Design.txtMovementZoneExplanation, Resources_Design.titleMovementImpossible);
            }
        }

        /// <summary>
        /// Compares points in floor coordinates with the backdrop's bounds, which are turned into
        /// floor coordinates by dividing its canvas position and size by Zoom. Left 200, Width 1000
        /// and Zoom 2 allow X from 100 to 600, with both edges included. An empty list returns
        /// true.
        /// </summary>
        private bool CheckPointsInsideFloorPlan(IList<Point> points)
        {
            bool test = true;
            foreach (var point in points)
            {
                if ((point.X < (Canvas.GetLeft(Backdrop) / this.DesignOptions.Zoom))
                || (point.X > (Canvas.GetLeft(Backdrop) / this.DesignOptions.Zoom) + Backdrop.Width / this.DesignOptions.Zoom)
                || (point.Y < (Canvas.GetTop(Backdrop) / this.DesignOptions.Zoom))
                || (point.Y > (Canvas.GetTop(Backdrop) / this.DesignOptions.Zoom) + Backdrop.Height / this.DesignOptions.Zoom))
                {
                    test = false;
                }
            }
            return test;
        }

        /// <summary>
        /// Converts the preview rectangle from zoomed canvas pixels to floor coordinates. The
        /// corners come back in the order top-left, top-right, bottom-right, bottom-left. Top 40,
        /// left 100, width 200 and height 60 at zoom 2 give left 50, top 20, right 150 and bottom
        /// 50.
        /// </summary>
        private IList<Point> GetPhysicalPointsForGraphicalRectangle(Rectangle rectangle)
        {
            double top = Canvas.GetTop(rectangle) / this.DesignOptions.Zoom;
            double left = Canvas.GetLeft(rectangle) / this.DesignOptions.Zoom;
            double right = left + rectangle.Width / this.DesignOptions.Zoom;
            double bottom = top + rectangle.Height / this.DesignOptions.Zoom;

            Point topLeft = new Point(left, top);
            Point topRight = new Point(right, top);
            Point bottomLeft = new Point(left, bottom);
            Point bottomRight = new Point(right, bottom);

            return new List<Point> { topLeft, topRight, bottomRight, bottomLeft };
        }

        /// <summary>
        /// Handles each click of polygon drawing. When newPolygonPoints is null, no polygon is in
        /// progress. The points are kept in zoomed canvas pixels and divided by Zoom only for the
        /// overlap checks.
        /// </summary>
        private void CanvasPolygon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Canvas canvas = (Canvas)sender;
            List<Point> polygonPointsOfSameZone = new List<Point>();

            if (this.DesignOptions.CanDraw)
            {
                if (newPolygonPoints != null)
                {
                    // Closing is decided by endPoint, the last raw pointer position from
                    // CanvasPolygon_MouseMove, and not by the click position. A squared distance
                    // under 80 means within about 8.9 px of the first point: an offset of (6,6)
                    // gives 72 and closes, while (7,6) gives 85 and does not.
                    var distance = DesignZoneHelper.FindDistanceToPointSquared(newPolygonPoints.First(), this.endPoint);
                    polygonFinished = distance < 80; //When snapping on first point, in square pixels
                }
                else
                {
                    // The first click clears the selection and starts a new point list.
                    this.UpdateSelectedItem(null, null, null);
                    newPolygonPoints = new List<Point>();
                    polygonFinished = false;
                }

                if (polygonFinished)
                {
                    // Both points snap to the first vertex, so GetLastLine checks the closing edge
                    // from the last vertex back to the first.
                    this.endPoint = newPolygonPoints.First();
                    this.startPoint = this.endPoint;
                    //getting all of the currently open polygon points for the same zone except the first and last point
                    if (newPolygonPoints != null && newPolygonPoints.Count > 2)
                    {
                        // The first and last vertices are left out because the closing edge ends
                        // on them.
                        for (int i = 1; i < newPolygonPoints.Count - 1; i++)
                        {
                            polygonPointsOfSameZone.Add(new Point(newPolygonPoints[i].X / this.DesignOptions.Zoom,
                                                        newPolygonPoints[i].Y / this.DesignOptions.Zoom));
                        }
                    }

                    // A rejected closing keeps the drawing open. The flag is reset and the points
                    // and lines stay, so the user can click elsewhere.
                    if (CheckLinePolygonOverlap() || CheckLinePolygonOfSameZoneOverlap(polygonPointsOfSameZone))
                    {
                        polygonFinished = false;
                        toasterWindow.NewToast(Criticity.Error, Resources_Design.txtCreationZoneExplanation, Resources_Design.titleAddingImpossible);
                        return;
                    }

                    this.newLine.X2 = this.endPoint.X;
                    this.newLine.Y2 = this.endPoint.Y;
                    // The polygon is built from the zoomed canvas points. Clearing
                    // newPolygonPoints makes the next click start a new polygon, and it also skips
                    // the vertex-adding branch below.
                    selectedPolygon = CreatePolygon(newPolygonPoints);
                    newPolygonPoints = null;

                    foreach (var line in canvas.Children.OfType<Line>().ToList())
                    {
                        canvas.Children.Remove(line);
                    }

                    // Canvas_MouseUp is attached only now, so the release of this closing click
                    // converts and saves the polygon. The handler detaches itself.
                    canvas.MouseUp += this.Canvas_MouseUp;
                }

                if (newPolygonPoints != null && !polygonFinished)
                {
                    //handling  of zero shift-vector length
                    if (this.straightLinePolygonPreviousPoint != null)
                    {
                        // straightLinePolygonPreviousPoint holds the end of the preview line as
                        // last drawn, including any Shift adjustment, so the new vertex matches
                        // what the user saw on screen.
                        this.startPoint = this.straightLinePolygonPreviousPoint.Value;
                    }
                    else
                    {
                        //get clicked points
                        this.startPoint = e.GetPosition(DesignCanvas);
                    }

                    //getting all of the currently open polygon points for the same zone without the last point
                    if (newPolygonPoints.Count > 0)
                    {
                        // Every vertex except the last is collected, because the new segment
                        // starts at the last one. GetLastLine then supplies that segment, from the
                        // last vertex to the new startPoint.
                        for (int i = 0; i < newPolygonPoints.Count - 1; i++)
                        {
                            polygonPointsOfSameZone.Add(new Point(newPolygonPoints[i].X / this.DesignOptions.Zoom,
                                                        newPolygonPoints[i].Y / this.DesignOptions.Zoom));
                        }
                        // A rejected click adds no vertex, and the current preview line stays.
                        if (CheckLinePolygonOverlap() || CheckLinePolygonOfSameZoneOverlap(polygonPointsOfSameZone))
                        {
                            toasterWindow.NewToast(Criticity.Error, Resources_Design.txtCreationZoneExplanation, Resources_Design.titleAddingImpossible);
                            return;
                        }
                    }

                    // A polygon holds at most 15 vertices. Once there are 15, further clicks only
                    // show a toast, and the polygon must be closed instead.
                    if (newPolygonPoints.Count == 15)
                    {
                        toasterWindow.NewToast(Criticity.Error, Resources_Design.txt15facesPolygon, Resources_Design.titleAddingImpossible);
                        return;
                    }

                    // A click on an existing vertex adds no duplicate point, but a new preview
                    // line still starts from that vertex.
                    if (!newPolygonPoints.Contains(startPoint)) newPolygonPoints.Add(startPoint);
                    // The new preview line starts with zero length, and CanvasPolygon_MouseMove
                    // stretches its end.
                    this.newLine = new Line()
                    {
                        Stroke = (Brush)Application.Current.TryFindResource("SEColor_SkyBlue"),
                        StrokeThickness = 5,
                        X1 = this.startPoint.X,
                        Y1 = this.startPoint.Y,
                        X2 = this.startPoint.X,
                        Y2 = this.startPoint.Y
                    };
                    canvas.Children.Add(this.newLine);
                }

                // Cleared after every click, so the next vertex comes either from a new mouse move
                // or from the click itself.
                this.straightLinePolygonPreviousPoint = null;
            }
        }

        private void CanvasPolygon_MouseMove(object sender, MouseEventArgs e)
        {
            // Drags the end of the preview line. This stops once the polygon has closed.
            if (this.DesignOptions.CanDraw && this.newLine != null && !polygonFinished)
            {
                endPoint = e.GetPosition(DesignCanvas);

                // With Shift held, the line end becomes the point that
                // GeometryHelper.StraigthLineForPolygon returns for the line start and the
                // pointer. If that call throws, the line keeps its previous end.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    try
                    {
                        System.Console.WriteLine("straightLinePolygonPreviousPoint: " + this.straightLinePolygonPreviousPoint);
                        //get Line previousPoint endpoint
                        var lineStartPoint = new Point(this.newLine.X1,
                                                        this.newLine.Y1);

                        var lineEndPoint = new Point(endPoint.X,
                                                            endPoint.Y);

                        var retPoint = GeometryHelper.StraigthLineForPolygon(lineStartPoint,
                                                                            lineEndPoint);

                        this.newLine.X2 = retPoint.X;
                        this.newLine.Y2 = retPoint.Y;

                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("ERROR:" + ex.ToString());
                    }
                }
                else
                {
                    this.newLine.X2 = endPoint.X;
                    this.newLine.Y2 = endPoint.Y;
                }
                // CanvasPolygon_MouseDown reads this stored end on the next click and uses it as
                // the new vertex.
                this.straightLinePolygonPreviousPoint = new Point(this.newLine.X2,
                                                                  this.newLine.Y2);

                var absoluteGrid = e.GetPosition(ContainerGrid);
                AutoScroll(absoluteGrid.X, absoluteGrid.Y);
            }
        }

        /// <summary>
        /// Tests the segment from GetLastLine, in floor coordinates, against every zone and subzone
        /// on the selected floor, and returns at the first overlap.
        /// </summary>
        private bool CheckLinePolygonOverlap()
        {
            List<Point> lineLastPoints = GetLastLine();
            foreach (var zone in designViewModel.SelectedFloor.Zones)
            {
                if (DesignZoneHelper.PointCollectionsOverlap(lineLastPoints, zone.Points)) return true;
                foreach (var subzone in zone.SubZones)
                {
                    if (DesignZoneHelper.PointCollectionsOverlap(lineLastPoints, subzone.Points)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the helper's result directly, comparing the new segment with the polygon's own
        /// earlier vertices.
        /// </summary>
        private bool CheckLinePolygonOfSameZoneOverlap(List<Point> polygonPointsOfSameZone)
        {
            List<Point> lineLastPoints = GetLastLine();
            if (!DesignZoneHelper.PointCollectionsOverlap(lineLastPoints, polygonPointsOfSameZone)) //overlap is only checked for an open polygon if the new line start- and endpoint don't touch any other point of the current polygon
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the pair of the last vertex and startPoint, both divided by Zoom.
        /// newPolygonPoints must be non-empty, since Last throws on an empty list, and both callers
        /// make sure of that. At zoom 2, (200,100) and (300,100) become (100,50) and (150,50).
        /// </summary>
        private List<Point> GetLastLine()
        {
            //zoom value is removed from the coordinates when added to the list to return
            Point lineEndPointLastPointOfPolygon = new Point(this.newPolygonPoints.Last().X / this.DesignOptions.Zoom,
                                                                this.newPolygonPoints.Last().Y / this.DesignOptions.Zoom);
            Point lineStartPointFirstPointOfPolygon = new Point(this.startPoint.X / this.DesignOptions.Zoom,
                                                                this.startPoint.Y / this.DesignOptions.Zoom);
            return new List<Point>() { lineEndPointLastPointOfPolygon, lineStartPointFirstPointOfPolygon };
        }

        private bool IsPointOnLine(Point lineStartPoint, Point lineEndPoint, Point point)
        {
            double a = (lineStartPoint.Y - lineEndPoint.Y) / (lineStartPoint.X - lineEndPoint.X);
            double b = lineStartPoint.Y - lineStartPoint.X * a;
            return (point.Y == a * point.X + b);
        }

        /// <summary>
        /// Copies the points, still zoomed, into a new PointCollection and adds the polygon to the
        /// canvas with the same stroke as the preview rectangle. It also stores the polygon in
        /// selectedPolygon as well as returning it.
        /// </summary>
        private Polygon CreatePolygon(IEnumerable<Point> points)
        {
            var polygon = new Polygon();
            var pointCollection = new PointCollection();
            foreach (var point in points)
            {
                pointCollection.Add(point);
            }

            polygon.Points = pointCollection;
            polygon.Stroke = (Brush)Application.Current.TryFindResource("SEColor_SkyBlue");
            polygon.StrokeThickness = 5;

            DesignCanvas.Children.Add(polygon);

            this.selectedPolygon = polygon;
            return polygon;
        }

        /// <summary>
        /// Scrolls during zone drags. The position is read from Mouse because these routed
        /// arguments carry no position.
        /// </summary>
        private void HandleZoneMove(object sender, RoutedEventArgs e)
        {
            var absoluteGrid = Mouse.GetPosition(ContainerGrid);
            AutoScroll(absoluteGrid.X, absoluteGrid.Y);
        }

        /// <summary>
        /// Commits the drawn shape when the button is released, with modeRectangle choosing the
        /// branch. ZoneIndex goes up only when a branch runs to its end, even if the floor refused
        /// the zone; the early returns skip it.
        /// </summary>
        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (modeRectangle)
            {
            
                // A null rectangle means no press started one during drawing.
                if (this.selectedRectangle == null) return;

                double area = this.selectedRectangle.Width * this.selectedRectangle.Height;

                // Overlap is checked before size. A rectangle that was clicked but never dragged
                // has a NaN area, so it is removed without the too-small toast.
                if (IsRectangleIntersect())
                {
                    DesignCanvas.Children.Remove(selectedRectangle);
                    toasterWindow.NewToast(Criticity.Error, Resources_Design.txtCreationZoneExplanation, Resources_Design.titleAddingImpossible);
                    return;
                }
                else if (double.IsNaN(this.selectedRectangle.Width) || double.IsNaN(this.selectedRectangle.Height) || area < minZoneSurface * this.DesignOptions.Zoom)
                {
                    DesignCanvas.Children.Remove(selectedRectangle);
                    if (!double.IsNaN(area)) toasterWindow.NewToast(Criticity.Error, Resources_Design.txtZoneTooSmall, Resources_Design.titleAddingImpossible);
                    return;
                }

                // The floor receives the position and size in floor coordinates, and a null return
                // means no zone was created. The preview rectangle is removed in every path.
                if(this.designViewModel.SelectedFloor.AddNewZone(Canvas.GetLeft(this.selectedRectangle) / this.DesignOptions.Zoom,
                    Canvas.GetTop(this.selectedRectangle) / this.DesignOptions.Zoom,
                    this.selectedRectangle.Width / this.DesignOptions.Zoom,
                    this.selectedRectangle.Height / this.DesignOptions.Zoom) == null)
                {
                    toasterWindow.NewToast(Criticity.Error, Resources_Design.msgInvalidLevelOfRoom, Resources_Design.titleAddingImpossible);
                }

                DesignCanvas.Children.Remove(selectedRectangle);
            }
            else
            {
                // The polygon branch detaches itself straight away, so it runs once for each
                // closing click.
                DesignCanvas.MouseUp -= this.Canvas_MouseUp;

                // Without a closed polygon, only leftover preview lines are cleared.
                if (this.selectedPolygon == null)
                {
                    foreach (var line in DesignCanvas.Children.OfType<Line>().ToList())
                    {
                        DesignCanvas.Children.Remove(line);
                    }
                    return;
                }

                // Polygons with fewer than 3 or more than 15 vertices are dropped and the point
                // list is reset. Only the too-few case shows a toast.
                if (selectedPolygon.Points.Count < 3 || selectedPolygon.Points.Count > 15)
                {
                    if (selectedPolygon.Points.Count < 3)
                    {
                        toasterWindow.NewToast(Criticity.Error, Resources_Design.txtErrorPolygon2Points, Resources_Design.titleAddingImpossible);
                    }

                    DesignCanvas.Children.Remove(selectedPolygon);
                    newPolygonPoints = null;
                    return;
                }

                // The polygon's points are replaced with floor coordinates, because
                // IsPolygonIntersect and AddNewZone compare and store those. At zoom 2, (300,200)
                // becomes (150,100).
                var points = new PointCollection();
                foreach (var point in selectedPolygon.Points)
                {
                    Point newPoint = new Point(point.X / this.DesignOptions.Zoom,
                        point.Y / this.DesignOptions.Zoom );
                    points.Add(newPoint);
                }
                selectedPolygon.Points = points;

                if (this.IsPolygonIntersect())
                {
                    DesignCanvas.Children.Remove(selectedPolygon);
                    toasterWindow.NewToast(Criticity.Error, Resources_Design.txtCreationZoneExplanation, Resources_Design.titleAddingImpossible);
                    return;
                }

                // The floor may refuse the polygon and return null. The drawn shape is removed
                // either way.
                var addedZone = this.designViewModel.SelectedFloor.AddNewZone(selectedPolygon.Points.ToList());
                if (addedZone == null)
                {
                    toasterWindow.NewToast(Criticity.Error, Resources_Design.txtCreationZoneExplanation, Resources_Design.titleAddingImpossible);
                }
                DesignCanvas.Children.Remove(selectedPolygon);
            }

            this.designViewModel.ZoneIndex++;
        }

        /// <summary>
        /// Compares the preview rectangle, in floor coordinates, with each top-level zone of the
        /// floor. Subzones are not checked here.
        /// </summary>
        private bool IsRectangleIntersect()
        {
            var rectanglePoints = GetPhysicalPointsForGraphicalRectangle(this.selectedRectangle);
            foreach (var zone in designViewModel.SelectedFloor.Zones)
            {
                if (DesignZoneHelper.PointCollectionsOverlap(rectanglePoints, zone.Points)) return true;
            }
            return false;
        }

        /// <summary>
        /// Expects selectedPolygon's points to be already divided by Zoom, as Canvas_MouseUp does
        /// before it calls this.
        /// </summary>
        private bool IsPolygonIntersect()
        {
            var PolygonPoints = this.selectedPolygon.Points;
            foreach (var zone in designViewModel.SelectedFloor.Zones)
            {
                if (DesignZoneHelper.PointCollectionsOverlap(PolygonPoints, zone.Points)) return true;
            }
            return false;
        }

        /// <summary>
        /// Records in the project that no side panel is open.
        /// </summary>
        private void CatalogMenuButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.project.CurrentOpenSidePanel = Services.ProjectManagement.SidePanelEnum.SidePanelNone;
        }

        /// <summary>
        /// Records the catalog as the open side panel.
        /// </summary>
        private void CatalogMenuButton_Checked(object sender, RoutedEventArgs e)
        {
            this.project.CurrentOpenSidePanel = Services.ProjectManagement.SidePanelEnum.CatalogSidePanel;
        }

        /// <summary>
        /// Enters scene mode. It sets the scene flags, listens for scene parameter changes and
        /// clears the selection. It calls HideShowLinks(true,true) on every floor, selects the
        /// first scene product (or null if there is none) and routes channel clicks on the canvas
        /// to HandleChannelClickedSceneMode.
        /// </summary>
        private void ScenesMenuButton_Checked(object sender, RoutedEventArgs e)
        {
            this.DesignOptions.SceneMode = true;
            ProductChannelControl.SceneMode = true;

            designViewModel.NotifySceneParamChanged += this.DesignViewModel_NotifySceneParamChanged;
            this.UpdateSelectedItem(null, null, null);
            designViewModel.Floors.ToList().ForEach(f => f.HideShowLinks(true,true));
            designViewModel.SceneCatalog.SelectedCatalogItem = designViewModel.SceneCatalog.AllProducts.FirstOrDefault();
            DesignCanvas.AddHandler(ProductChannelControl.MouseClickEvent, new RoutedEventHandler(HandleChannelClickedSceneMode));
            this.project.CurrentOpenSidePanel = Services.ProjectManagement.SidePanelEnum.SceneCatalogSidePanel;
        }

        /// <summary>
        /// Leaves scene mode: what ScenesMenuButton_Checked set is undone, links show again as the
        /// eye and the filter say, and no side panel is saved as open.
        /// </summary>
        private void ScenesMenuButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.DesignOptions.SceneMode = false;
            ProductChannelControl.SceneMode = false;

            designViewModel.NotifySceneParamChanged -= this.DesignViewModel_NotifySceneParamChanged;
            // A new delegate instance can remove the handler added in ScenesMenuButton_Checked,
            // because delegates with the same target and method compare equal.
            DesignCanvas.RemoveHandler(ProductChannelControl.MouseClickEvent, new RoutedEventHandler(HandleChannelClickedSceneMode));
            designViewModel.Floors.ToList().ForEach(f => f.HideShowLinks(!designViewModel.IsEyeChecked));
            this.UpdateSelectedItem(null, null, null);
            this.project.CurrentOpenSidePanel = Services.ProjectManagement.SidePanelEnum.SidePanelNone;
        }
    }
}
