/*
 * Adds an IModalService extension that opens the PDF viewer modal with a title, a document URL and
 * a confirm-button label.
 */
using BlazorPdf.Components;

using Ishtar.Modals.Abstractions.Interfaces;

namespace BlazorPdf.Extents;

public static class ModalServiceExtent
{
    public static async Task<PDFViewerModal?> ShowPDF(
        this IModalService service,
        string title,
        string pdfUrl,
        string validationButton = "OK")
    {

        // Returns ShowModal's result as is. CloseOnClickOutside lets a click outside the dialog
        // dismiss it.
        return await service.ShowModal<PDFViewerModal, PDFViewerModal.PdfModalContext>(new PDFViewerModal.PdfModalContext()
        {
            Title = title,
            PdfUrl = pdfUrl,
            ValidationButton = validationButton,
            CloseOnClickOutside = true,
        });
    }

}
