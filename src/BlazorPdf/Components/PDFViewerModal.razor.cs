/*
 * Shows a PDF inside a modal. The body is an iframe that opens the bundled pdf.js viewer, with the
 * context's PdfUrl passed as the file query parameter. The header shows the context's Title, and
 * the footer button hides the modal. The nested context type adds a required PdfUrl to
 * InfoModalData.
 */
using Ishtar.Modals.Abstractions.Models;
using Ishtar.Modals.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Web;

namespace BlazorPdf.Components
{
    public class PDFViewerModal : BaseModal<PDFViewerModal.PdfModalContext>
    {
        /// <summary>
        /// UrlEncode keeps the URL as a single query value, so "docs/a b.pdf" becomes
        /// "docs%2fa+b.pdf". With no context, the file parameter is left empty.
        /// </summary>
        public string PdfViewerUri => _pdfViewerBaseUri + HttpUtility.UrlEncode(Context?.PdfUrl ?? "");
        string _pdfViewerBaseUri = "_content/BlazorPdf/pdfjs/web/viewer.html?file=";

        private void _onclickOk()
        {
            this.Hide();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<ModalLayout>(0);
            __builder.AddAttribute(1, "Header", (RenderFragment)((__builder) =>
            {
                __builder.AddContent(2, Context?.Title);
            })
            );

            __builder.AddAttribute(3, "Body", (RenderFragment)((__builder2) => {
                __builder2.OpenElement(4, "iframe");
                __builder2.AddAttribute(5, "src", PdfViewerUri);
                __builder2.AddAttribute(6, "style", "width:100%;height:100%;");
                __builder2.CloseElement();
            }));

            __builder.AddAttribute(7, "Footer", (RenderFragment)(__builder=>{
                __builder.OpenElement(8, "button");
                __builder.AddAttribute(9, "onclick", _onclickOk);
                __builder.AddAttribute(10, "class", "btn backgroundMainColor");

                // A supplied ValidationButton replaces the default check icon as the button's
                // content.
                if(Context?.ValidationButton !=null)
                {
                    __builder.AddContent(11, Context.ValidationButton);
                }
                else
                {
                    __builder.AddMarkupContent(12, "<i class=\"fa fa-check whiteIcon\"></i>");
                }
                __builder.CloseElement();
            }));
            __builder.CloseComponent();
        }

        public class PdfModalContext : InfoModalData
        {
            public required string PdfUrl { get; set; }
        }
    }
}
