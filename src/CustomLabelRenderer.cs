/*
 * Registers this LabelRenderer subclass as the Android renderer for Xamarin.Forms Label views.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(CustomLabelRenderer))]

public class CustomLabelRenderer : LabelRenderer
{
    public CustomLabelRenderer()
    {
    }
}
