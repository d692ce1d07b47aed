/*
 * Renders one iframe that opens PdfUrl in the bundled pdf.js viewer, using the caller's class and
 * style; by default the style fills the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Web;

namespace BlazorPdf.Components
{
    public class PdfLinkViewer : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "iframe");
            __builder.AddAttribute(1, "src", _pdfViewerUri);
            __builder.AddAttribute(2, "style", Style);
            __builder.AddAttribute(3, "class", Class);
            __builder.CloseElement();
        }

        private readonly string _pdfViewerBaseUri = "_content/BlazorPdf/pdfjs/web/viewer.html?file=";
        /// <summary>
        /// Encoded so the URL stays one query value. The URI is rebuilt on each render, so a
        /// changed PdfUrl gives the iframe a new src.
        /// </summary>
        private string _pdfViewerUri => _pdfViewerBaseUri + HttpUtility.UrlEncode(PdfUrl ?? "");
        [Parameter]
        public required string PdfUrl { get; set; }
        [Parameter]
        public string Class { get; set; } = "";
        [Parameter]
        public string Style { get; set; } = "width:100%;height:100%;";
    }
}
