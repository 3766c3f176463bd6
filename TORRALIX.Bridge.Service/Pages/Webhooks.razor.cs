/*
 * Code-behind for the /webhooks page. It removes webhooks through the injected service and runs a
 * page-leave script when disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Web.TORRALIX.Common.Data;
using Web.TORRALIX.Common.Services;

namespace Application.TORRALIX.Bridge.Service.Pages;

[ Route( "/webhooks" ) ]
public partial class Webhooks : IDisposable
{
  [ Inject ]
  private IWebhookService WebhookService { get; set; }

  [ Inject ]
  private IJSRuntime JSRuntime { get; set; }

  public void DeleteWebhook( Webhook webhook )
  {
    if ( webhook != null )
    {
      WebhookService.Unsubscribe( webhook );
      // Re-renders so the page reflects the removal.
      StateHasChanged();
    }
  }

  public void Dispose()
  {
    JSRuntime.InvokeVoidAsync( "onleavepage" );
  }
}
