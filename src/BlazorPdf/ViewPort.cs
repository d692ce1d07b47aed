/*
 * Wraps a JavaScript viewport object and caches its width and height as doubles read through
 * DomHelper. Instances can only come from Load, because the constructor is private.
 */
using Ishtar.Canvas.Base.JsInterop;

using Microsoft.JSInterop;

namespace BlazorPdf.PdfJs;

public class PdfJsViewPort
{
    private readonly IJSObjectReference _jsViewPort;
    private readonly DomHelper _domHelper;


    public double Width { get; private set; }
    public double Heigth { get; private set; }

    private PdfJsViewPort(IJSObjectReference jsViewPort, DomHelper domHelper)
    {
        _jsViewPort = jsViewPort;
        _domHelper = domHelper;
    }

    /// <summary>
    /// Calls Update before returning, so Width and Heigth are filled in on first use.
    /// </summary>
    public static async Task<PdfJsViewPort> Load(IJSObjectReference jsViewPort, DomHelper domHelper)
    {
        PdfJsViewPort ret = new PdfJsViewPort(jsViewPort, domHelper);
        await ret.Update();
        return ret;
    }

    /// <summary>
    /// Reads "width" then "height" in two awaited interop calls. Call this again to refresh the
    /// values.
    /// </summary>
    public async Task Update()
    {
        Width = await _domHelper.GetProperty<double>(_jsViewPort, "width");
        Heigth = await _domHelper.GetProperty<double>(_jsViewPort, "height");
    }

}
