/*
 * Holds a PDF source, either a URL or bytes, together with the interop and DOM helpers that its
 * pages share. LoadDocument opens the document in pdf.js and reads its page count; GetPage must
 * come after it, because it uses the loaded JS document.
 */
using Ishtar.Canvas.Base.JsInterop;
using Microsoft.JSInterop;

namespace BlazorPdf.PdfJs;
public class PdfJsDocument
{
    internal readonly PdfJsInterop _pdfJsInterop;
    internal readonly DomHelper _domHelper;
    private readonly IJSRuntime _js;

    public string PdfUrl { get; set; }
    public byte[] PdfData { get; set; }


    private IJSObjectReference? _jsDocument { get; set; }

    public bool IsLoaded { get; internal set; }

    public int NbPages { get; internal set; }
    
    public PdfJsDocument(IJSRuntime js, string pdfUrl)
    {
        _js = js;
        PdfUrl = pdfUrl;
        _pdfJsInterop = new PdfJsInterop(js);
        _domHelper = new DomHelper(js);
    }

    public PdfJsDocument(IJSRuntime js, byte[] pdfData)
    {
        _js = js;
        PdfData = pdfData;
        _pdfJsInterop = new PdfJsInterop(js);
        _domHelper = new DomHelper(js);
    }

    public async Task LoadDocument()
    {
        // When both are set, the bytes take precedence over the URL.
        if (PdfData != null)
        {
            _jsDocument = await _pdfJsInterop.GetDocument(PdfData);
        }
        else
        {
            _jsDocument = await _pdfJsInterop.GetDocument(PdfUrl);
        }

        NbPages = await _domHelper.GetProperty<int>(_jsDocument!, "numPages");
        IsLoaded = true;
    }

    public async Task<PdfjsPage> GetPage(int pageNumber)
    {
        var jsPdfPage = await _pdfJsInterop.GetPage(_jsDocument!, pageNumber);
        // Each call creates a new wrapper around a fresh JS page object; the caller owns it and
        // disposes it.
        return new PdfjsPage(_js, jsPdfPage, _pdfJsInterop, _domHelper);
    }

}
