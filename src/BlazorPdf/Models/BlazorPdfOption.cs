/*
 * Declares the two page orientations; Portrait is the default value 0.
 */
namespace BlazorPdf;

public enum Orientation
{
    Portrait,
    Landscape
}
