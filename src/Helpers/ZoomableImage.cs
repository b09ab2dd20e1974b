namespace IxbeVan.Helpers;

// An Image that zooms in and out on a double tap
public class ZoomableImage : Image
{
    public ZoomableImage()
    {
        var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
        doubleTap.Tapped += (sender, e) => Scale = Scale == 1 ? 2 : 1;
        GestureRecognizers.Add(doubleTap);
    }
}
