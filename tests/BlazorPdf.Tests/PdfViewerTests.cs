/*
 * Drives PdfViewer through its toolbar against the fake pdf.js answers of PdfJsTestContext, where
 * the container scale is 3. Page changes go through the chevrons and the number input, and zoom
 * goes through the search buttons, the range input and the dark reset button. Each step is checked
 * by the count of renderPage calls, the page given to getPage and the render scale, which is 3 ×
 * zoom / 100. The download button is checked through the Blob and link calls of JSDownloadService.
 */
using System.Text.Json;
using BlazorPdf.Components;
using Bunit;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorPdf.Tests;

public class PdfViewerTests : PdfJsTestContext
{
    /// <summary>
    /// LoadData runs on the renderer's dispatcher, and page one has been rendered by the time it
    /// returns.
    /// </summary>
    private async Task<IRenderedComponent<PdfViewer>> RenderLoaded()
    {
        var cut = Render<PdfViewer>();
        await cut.InvokeAsync(() => cut.Instance.LoadData(Pdf));
        return cut;
    }

    /// <summary>
    /// The renders count is the number of renderPage calls since the component was rendered, so
    /// each page or zoom change raises it by one. The scale is compared to 6 decimal places.
    /// </summary>
    private Task WaitForRender(int renders, int page, double scale) => Eventually(() =>
    {
        Assert.Equal(renders, Calls("renderPage").Count);
        Assert.Equal(page, LastArgument("getPage", 1));
        Assert.Equal(scale, (double)LastArgument("renderPage", 2)!, 6);
    });

    [Fact]
    public async Task LoadData_renders_page_one_at_the_container_scale()
    {
        await RenderLoaded();

        Assert.Same(Pdf, LastArgument("getDocument", 0));
        // Surrounding: max(400 / 200, 300 / 100) = 3, at a zoom of 100 %.
        Assert.Equal(1, LastArgument("getPage", 1));
        Assert.Equal(3.0, (double)LastArgument("renderPage", 2)!, 6);
    }

    [Fact]
    public async Task Chevrons_and_page_input_keep_the_page_within_the_document()
    {
        var cut = await RenderLoaded();

        await cut.Find(".fa-chevron-up").ClickAsync(new MouseEventArgs());
        await WaitForRender(2, 2, 3);
        // From page 2, these two clicks bring only one more render, at page 3, the last page.
        await cut.Find(".fa-chevron-up").ClickAsync(new MouseEventArgs());
        await cut.Find(".fa-chevron-up").ClickAsync(new MouseEventArgs());
        await WaitForRender(3, 3, 3);
        Assert.Equal("3", cut.Find("input[type=number]").GetAttribute("value"));
        // "0" is raised to page 1.
        await cut.Find("input[type=number]").ChangeAsync("0");
        await WaitForRender(4, 1, 3);
        // Going down from page 1 stays on page 1 but still renders again.
        await cut.Find(".fa-chevron-down").ClickAsync(new MouseEventArgs());
        await WaitForRender(5, 1, 3);
        // "99" is lowered to page 3.
        await cut.Find("input[type=number]").ChangeAsync("99");
        await WaitForRender(6, 3, 3);
    }

    [Fact]
    public Task A_page_change_during_a_render_waits_for_it() => PageChangeWaitsForTheRunningRender<PdfViewer>(viewer => viewer.LoadData(Pdf));

    [Fact]
    public async Task Zoom_stays_within_50_and_400_and_the_render_scale_follows_it()
    {
        var cut = await RenderLoaded();

        await cut.Find(".fa-search-minus").ClickAsync(new MouseEventArgs());
        // One click takes the zoom from 100 to 99 %, so 3 × 0.99 = 2.97.
        await WaitForRender(2, 1, 2.97);
        // 10 is raised to the minimum of 50 %: 3 × 0.5 = 1.5.
        await cut.Find("input[type=range]").ChangeAsync("10");
        await WaitForRender(3, 1, 1.5);
        // 1000 is lowered to the maximum of 400 %: 3 × 4 = 12.
        await cut.Find("input[type=range]").ChangeAsync("1000");
        await WaitForRender(4, 1, 12);
        // At 400 % the plus button keeps the zoom there but still renders again.
        await cut.Find(".fa-search-plus").ClickAsync(new MouseEventArgs());
        await WaitForRender(5, 1, 12);
        Assert.Equal("400 %", cut.Find("label").TextContent);
        // Reset goes back to 100 %, so the scale is 3 again.
        await cut.Find(".btn-dark").ClickAsync(new MouseEventArgs());
        await WaitForRender(6, 1, 3);
    }

    [Fact]
    public async Task Download_saves_the_loaded_bytes_as_a_pdf_under_DownloadName()
    {
        var cut = Render<PdfViewer>(p => p.Add(v => v.DownloadName, "report.pdf"));
        await cut.Find(".fa-download").ClickAsync(new MouseEventArgs());
        // Before any data is loaded, the download button makes no Blob.
        Assert.Empty(Calls("Blob"));

        await cut.InvokeAsync(() => cut.Instance.LoadData(Pdf));
        await cut.Find(".fa-download").ClickAsync(new MouseEventArgs());

        var blob = Assert.Single(Calls("Blob"));
        // The Blob gets the very bytes given to LoadData, typed as a PDF, and the link saves them
        // under DownloadName.
        Assert.Equal(Pdf, ((object[])blob.Arguments[0]!)[0]);
        Assert.Equal("""{"type":"application/pdf"}""", JsonSerializer.Serialize(blob.Arguments[1]));
        Assert.Contains("\"download\":\"report.pdf\"", JsonSerializer.Serialize(LastArgument("Object.assign", 1)));
        Assert.Single(Calls("click"));
    }
}
