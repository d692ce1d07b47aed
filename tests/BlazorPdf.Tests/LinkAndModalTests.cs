/*
 * Checks two ways of showing a PDF through the bundled pdf.js viewer, judged only by rendered
 * markup: PdfLinkViewer's iframe, and the ShowPDF extension on IModalService, whose modal is drawn
 * by a ModalContainer. Both point the iframe at viewer.html with the PDF's URL encoded into its
 * file query value.
 */
using BlazorPdf.Components;
using BlazorPdf.Extents;
using Bunit;
using Ishtar.Modals.Abstractions.Interfaces;
using Ishtar.Modals.Base;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace BlazorPdf.Tests;

public class LinkAndModalTests : PdfJsTestContext
{
    [Fact]
    public void PdfLinkViewer_opens_the_viewer_on_the_encoded_url()
    {
        var cut = Render<PdfLinkViewer>(p => p
            .Add(v => v.PdfUrl, "/docs/a b&c.pdf")
            .Add(v => v.Class, "framed")
            .Add(v => v.Style, "height:10px"));

        var iframe = cut.Find("iframe");
        // The slashes become %2f, the space becomes + and the & becomes %26, so the whole path
        // stays one file value instead of ending the query value at the &.
        Assert.Equal("_content/BlazorPdf/pdfjs/web/viewer.html?file=%2fdocs%2fa+b%26c.pdf", iframe.GetAttribute("src"));
        Assert.Equal("framed", iframe.GetAttribute("class"));
        Assert.Equal("height:10px", iframe.GetAttribute("style"));
    }

    [Fact]
    public async Task ShowPDF_shows_the_title_the_viewer_and_a_button_that_closes_it()
    {
        // The container has to be rendered first: ShowModal's task only finishes when the
        // container captures the modal component's reference.
        var container = Render<ModalContainer>();
        var modals = Services.GetRequiredService<IModalService>();

        // ShowPDF runs on the renderer's dispatcher and returns the shown modal, which is not null
        // once the container has rendered it.
        Assert.NotNull(await container.InvokeAsync(() => modals.ShowPDF("Report", "/a.pdf")));

        Assert.Equal("Report", container.Find(".modal-header").TextContent);
        Assert.Equal("_content/BlazorPdf/pdfjs/web/viewer.html?file=%2fa.pdf", container.Find("iframe").GetAttribute("src"));
        Assert.Equal("OK", container.Find(".modal-footer button").TextContent);
        await container.Find(".modal-footer button").ClickAsync(new MouseEventArgs());
        // Clicking OK closes the modal, so its viewer is gone.
        Assert.Empty(container.FindAll("iframe"));

        // With no validation button text, the footer button shows a check icon instead.
        await container.InvokeAsync(() => modals.ShowPDF("Report", "/a.pdf", validationButton: null!));
        Assert.NotNull(container.Find(".modal-footer button i.fa-check"));
    }
}
