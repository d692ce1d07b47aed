// Browser side of PdfJsInterop: pdf.js 3.11 (copied by the build into pdfjs/) sets globalThis.pdfjsLib when imported.
import "./pdfjs/build/pdf.js";

const pdfjsLib = globalThis.pdfjsLib;
pdfjsLib.GlobalWorkerOptions.workerSrc = new URL("./pdfjs/build/pdf.worker.js", import.meta.url).href;

// src is a URL, or the PDF's bytes (a C# byte[] arrives as a Uint8Array).
export function getDocument(src) {
    return pdfjsLib.getDocument(typeof src === "string" ? src : { data: src }).promise;
}

export function getPage(pdf, n) {
    return pdf.getPage(n);
}

export function getViewport(page, scale) {
    return page.getViewport({ scale });
}

export async function renderPage(page, canvas, scale) {
    const viewport = page.getViewport({ scale });
    canvas.width = viewport.width;
    canvas.height = viewport.height;
    await page.render({ canvasContext: canvas.getContext("2d"), viewport }).promise;
}

export function dispose(obj) {
    obj.cleanup();
    return true;
}

export function showPrompt(message) {
    return prompt(message);
}
