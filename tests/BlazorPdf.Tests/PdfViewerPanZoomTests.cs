/*
 * Checks PdfViewerPanZoom against the fake pdf.js answers. Loading renders page one at four times
 * the fit scale, and the toolbar's zoom buttons are handed on to the panzoom's zoomIn, zoomOut and
 * reset calls instead of rendering again. The shared test also checks that a page change waits for
 * a running render.
 */
using BlazorPdf.Components;
using Bunit;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorPdf.Tests;

public class PdfViewerPanZoomTests : PdfJsTestContext
{
    [Fact]
    public async Task LoadData_renders_page_one_at_four_times_the_fit_and_the_zoom_goes_through_the_panzoom()
    {
        var cut = Render<PdfViewerPanZoom>();

        await cut.InvokeAsync(() => cut.Instance.LoadData(Pdf));

        Assert.Same(Pdf, LastArgument("getDocument", 0));
        Assert.Equal(1, LastArgument("getPage", 1));
        // Fit: min(400 / 200, 300 / 100) = 2, rendered four times larger for the pan-zoom's scale.
        Assert.Equal(8.0, (double)LastArgument("renderPage", 2)!, 6);
        // Loading the data resets the panzoom once.
        Assert.Single(Calls("reset"));

        await cut.Find(".fa-search-plus").ClickAsync(new MouseEventArgs());
        await cut.Find(".fa-search-minus").ClickAsync(new MouseEventArgs());
        // The dark button is the reset, which makes the second reset call.
        await cut.Find(".btn-dark").ClickAsync(new MouseEventArgs());
        Assert.Single(Calls("zoomIn"));
        Assert.Single(Calls("zoomOut"));
        Assert.Equal(2, Calls("reset").Count);
    }

    [Fact]
    public Task A_page_change_during_a_render_waits_for_it() => PageChangeWaitsForTheRunningRender<PdfViewerPanZoom>(viewer => viewer.LoadData(Pdf));
}
