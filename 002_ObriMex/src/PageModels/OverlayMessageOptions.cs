/*
 * Plain holder for the overlay's state. It raises no change events, so BasePageModel raises
 * MessageOverlay changed after each edit to refresh bound views.
 */
namespace ObriMex.PageModels
{
    public class OverlayMessageOptions
    {
        public bool ShowPositiveButton { get; set; }
        public string PositiveText { get; set; }
        public bool ShowNegativeButton { get; set; }
        public string NegativeText { get; set; }
        public bool IsVisible { get; set; }
        public bool ShowLoading { get; set; }
        public string CheckCode { get; set; }
        public bool ShowCheckCode { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
