/*
 * Tests the PDF canvas elements on a 600 x 400 ManagedCanvas against the fake pdf.js answers of
 * PdfJsTestContext, in which a page is 100 x 200 at scale 1. The tests cover clamping of the page
 * number, the scale a page is rendered at and the spot it is drawn at, automatic fitting, and
 * dragging with the mouse. The drawn spot is read back from the last drawImage call.
 */
using BlazorPdf.PdfJs;
using Bunit;
using Ishtar.Canvas.Base;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorPdf.Tests;

// A canvas of 600 x 400.
public class PdfCanvasElementTests : PdfJsTestContext
{
    private IRenderedComponent<ManagedCanvas> RenderCanvas()
        => Render<ManagedCanvas>(p => p.Add(c => c.Width, 600).Add(c => c.Height, 400));

    private void AssertDrawnAt(double x, double y, double width, double height)
        => Assert.Equal(new object?[] { 0.0, 0.0, width, height, x, y, width, height }, Calls("drawImage")[^1].Arguments.Skip(1));

    [Fact]
    public async Task LoadPage_keeps_the_page_within_the_document()
    {
        var element = new PdfCanvasElement("/a.pdf", JSInterop.JSRuntime);

        // Page 0 is raised to 1, and 99 is lowered to 3, the document's page count.
        await element.LoadPage(0);
        Assert.Equal(1, element.CurrentPageNumber);
        await element.LoadPage(99);
        Assert.Equal(3, element.CurrentPageNumber);

        Assert.Equal(3, LastArgument("getPage", 1));
        // Two page loads still call getDocument only once.
        Assert.Equal("/a.pdf", Assert.Single(Calls("getDocument")).Arguments[0]);
    }

    [Fact]
    public async Task Draw_renders_the_page_and_draws_it_at_LeftCorner()
    {
        var canvas = RenderCanvas().Instance;
        var element = new PdfCanvasElement("/a.pdf", JSInterop.JSRuntime);
        await element.LoadPage(2);
        element.Scale = 1.5;

        await canvas.AddOrUpdateCanvasElement(element);
        Assert.Equal(1.5, LastArgument("renderPage", 2));
        // At scale 1.5 the page is 150 x 300. The spot equals the centred one: 225 = (600 − 150) /
        // 2 and 50 = (400 − 300) / 2.
        AssertDrawnAt(225, 50, 150, 300);

        element.LeftCorner.X = 10;
        await canvas.AddOrUpdateCanvasElement(element);
        // Moving LeftCorner alone draws again without a second renderPage, because the page and
        // scale have not changed.
        Assert.Single(Calls("renderPage"));
        AssertDrawnAt(10, 50, 150, 300);
    }

    [Fact]
    public async Task AutoScale_fits_the_page_in_the_canvas_and_centres_it()
    {
        var canvas = RenderCanvas().Instance;
        var element = new BackgroundPdfCanvasElement("/a.pdf", JSInterop.JSRuntime);
        await element.LoadPage(1);

        element.AutoScale();
        await canvas.AddOrUpdateCanvasElement(element);

        // Fit: min(400 / 200, 600 / 100) = 2, so 200 x 400, centred.
        Assert.Equal(2.0, LastArgument("renderPage", 2));
        AssertDrawnAt(200, 0, 200, 400);
    }

    [Fact]
    public async Task Dragging_moves_the_page_only_while_it_is_pressed()
    {
        var cut = RenderCanvas();
        var element = new DragablePdfCanvasElement("/a.pdf", JSInterop.JSRuntime) { TopLevelOnDrag = true };
        var updates = 0;
        // Counts the element's updates.
        element.OnUpdate = _ => Task.FromResult(++updates);
        await element.LoadPage(1);
        // Drawn at scale 1: 100 x 200 at (250, 100).
        await cut.Instance.AddOrUpdateCanvasElement(element);
        var surface = cut.Find("canvas");

        // The page covers 250–350 x 100–300, so a press at (10, 10) misses it and the following
        // move leaves the page where it is.
        await surface.MouseDownAsync(new MouseEventArgs { OffsetX = 10, OffsetY = 10 });
        await surface.MouseMoveAsync(new MouseEventArgs { OffsetX = 20, OffsetY = 20 });
        Assert.Equal((250.0, 100.0), (element.LeftCorner.X, element.LeftCorner.Y));

        await surface.MouseDownAsync(new MouseEventArgs { OffsetX = 300, OffsetY = 200 });
        // The press at (300, 200) hits the page, so the move of (+30, −10) shifts the corner from
        // (250, 100) to (280, 90).
        await surface.MouseMoveAsync(new MouseEventArgs { OffsetX = 330, OffsetY = 190 });
        Assert.Equal((280.0, 90.0), (element.LeftCorner.X, element.LeftCorner.Y));
        Assert.Equal(1, updates);

        // After the mouse is released, the next move does nothing. A new press inside the page at
        // 280–380 x 90–290 is then cut short by mouse out, so the last move does nothing either
        // and no further update comes.
        await surface.MouseUpAsync(new MouseEventArgs { OffsetX = 330, OffsetY = 190 });
        await surface.MouseMoveAsync(new MouseEventArgs { OffsetX = 400, OffsetY = 250 });
        await surface.MouseDownAsync(new MouseEventArgs { OffsetX = 300, OffsetY = 200 });
        await surface.MouseOutAsync(new MouseEventArgs());
        await surface.MouseMoveAsync(new MouseEventArgs { OffsetX = 400, OffsetY = 250 });
        Assert.Equal((280.0, 90.0), (element.LeftCorner.X, element.LeftCorner.Y));
        Assert.Equal(1, updates);
    }
}
