using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PinguApps.BlazorComponents.Controls;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Legal;

/// <summary>
/// This page is routed to /terms, which the footer links; its text comes from the content store.
/// </summary>
[Route("/terms")]
public class Terms : ComponentBase
{
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageMetaData>(0);
		builder.AddAttribute(1, "Title", "Terms of Service | ZenmeLin");
		builder.AddAttribute(2, "Description", "The terms of service for ZenmeLin.");
		builder.CloseComponent();
		builder.AddMarkupContent(3, "<h1>Terms of Service</h1>\n");
		builder.OpenComponent<ContentSkeleton>(4);
		builder.AddAttribute(5, "Key", "TermsOfService");
		builder.AddAttribute(6, "Quantity", 10);
		builder.CloseComponent();
	}
}
