// Stand-in for the outside package Ishtar.Canvas.Base (not served by NuGet): scale of a content in a container.
namespace Ishtar.Canvas.Base.Helpers;

public enum ScalingMode
{
    Fit,
    Surrounding
}

public static class CalculationsHelper
{
    // Fit: the content stands whole inside the container; Surrounding: the content covers the container.
    public static double CalculateRatioFromContainerDimensions(double containerHeight, double containerWidth, double contentHeight, double contentWidth, ScalingMode scalingMode)
    {
        var heightRatio = containerHeight / contentHeight;
        var widthRatio = containerWidth / contentWidth;
        return scalingMode == ScalingMode.Fit ? Math.Min(heightRatio, widthRatio) : Math.Max(heightRatio, widthRatio);
    }
}
