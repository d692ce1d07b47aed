/*
 * Empty class carrying these using directives; its Execute method does nothing.
 */
using Microsoft.AspNetCore.Components.Rendering;
using BlazorPdf.Components;
using Microsoft.AspNetCore.Components;

namespace BlazorPdf
{
	public class _Imports
	{
        protected void Execute() { }
    }
}
