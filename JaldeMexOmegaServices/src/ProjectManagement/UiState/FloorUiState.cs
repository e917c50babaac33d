namespace JaldeMex.Omega.Services.ProjectManagement.UiState
{
    /// <summary>
    /// Canvas view of one floor, saved under the key from GetFloorsUiStateBlobId.
    /// </summary>
    public class FloorUiState
    {
        /// <summary>
        /// Zoom of layout canvas
        /// </summary>
        public double Zoom
        {
            get; set;
        }

        /// <summary>
        /// Horizontal Scrollbar's offset
        /// </summary>
        public double HorizontalOffset
        {
            get; set;
        }

        /// <summary>
        /// Vertical Scrollbar's offset
        /// </summary>
        public double VerticalOffset
        {
            get; set;
        }

        /// <summary>
        /// Opacity of floor
        /// </summary>
        public double Opacity
        {
            get; set;
        }

        /// <summary>
        /// Opacity of links of floor
        /// </summary>
        public double LinkOpacity
        {
            get; set;
        }
        /// <summary>
        /// Values are stored as given; zoom, offsets and opacities have no range checks.
        /// </summary>
        public FloorUiState(double zoom, double horizontalOffset, double verticalOffset, double opacity, double linkOpacity)
        {
            Zoom = zoom;
            HorizontalOffset = horizontalOffset;
            VerticalOffset = verticalOffset;
            Opacity = opacity;
            LinkOpacity = linkOpacity;
        }
    }
}
