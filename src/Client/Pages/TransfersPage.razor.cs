/*
 * Lists transfers by placing a TransferList inside the shared page template under a fixed title.
 * The page keeps a reference to that list so that disposing the page also disposes the list.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace manager.client.Pages;
using Shared;

[Route("/transfers")]
public class TransfersPage : ComponentBase, IDisposable
{
    private TransferList list {get;set;}
    [Inject] LocalStorage storage {get;set;}

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Templates.PageTemplate>(0);
        builder.AddComponentParameter(1, "TitleText", "Список операций платежек");
        builder.AddAttribute(2, "Content", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder content)
    {
        content.OpenComponent<TransferList>(3);
        content.AddComponentReferenceCapture(4, value => list = (TransferList)value);
        content.CloseComponent();
    }

    public void Dispose()
    {
        // The list is still null if the page is disposed before its first render.
        list?.Dispose();
    }
}
