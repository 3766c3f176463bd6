/*
 * Gets or sets the GPU used for HX encoding, stored on the HostModel of a ProxyHXTestService,
 * which also supplies the list of known GPUs. A posted name is accepted only if it matches a
 * listed GPU, ignoring case, and it is then stored exactly as the caller typed it. Errors tell an
 * unknown or empty name apart from a missing GPU list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Application.TORRALIX.Bridge.Common.Models;
using Application.TORRALIX.Bridge.Common.Services;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host HX GPU")]
[Description( "Get or set the host HX GPU. Will always return the current host HX GPU." )]
[Get( "host/hx_gpu" )]
[Post( "host/hx_gpu" )]
public sealed class HostHXSelectedGPU(
    ProxyHXTestService proxyHXTestService ) : BaseEndpoint<HostModel>( proxyHXTestService.HostModel, x => x.SelectedGPU )
{
    // ReSharper disable once SuggestBaseTypeForParameterInConstructor
    private readonly ProxyHXTestService m_proxyHXTestService = proxyHXTestService;

    [DisplayName("HX GPU")]
    [Description( "When provided on a POST request, the host HX GPU will be set." )]
    [Parameter( "value", false, "Auto", "The name of the GPU. Use 'Auto' to automatically select a GPU." )]
    public String HXSelectedGPU { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        // The null-conditional stops a missing value from throwing, and upper-casing both sides
        // lets "gpu 0" match a listed "GPU 0".
        var upperCaseGpu = HXSelectedGPU?.ToUpperInvariant();
        var hasValue = !String.IsNullOrEmpty( upperCaseGpu );
        // This is a lazy projection that Contains enumerates later; it stays null when the service
        // has no list yet.
        IEnumerable<String> currentGPUs = m_proxyHXTestService.GPUList?.Select( x => x.ToUpperInvariant() );

        if ( hasValue && currentGPUs != null && currentGPUs.Contains( upperCaseGpu ) )
        {
            // The caller's original casing is stored, not the upper-cased copy, and the
            // null-forgiving operator holds because hasValue was true.
            Subject.SelectedGPU = HXSelectedGPU!;
            serviceResponse.SetContent( Subject.SelectedGPU );
        }
        else if ( currentGPUs != null )
        {
            serviceResponse.SetContentAndError( Subject.SelectedGPU, $"'{HXSelectedGPU}' is not a known GPU or is null or empty." );
        }
        else
        {
            // Reached only when GPUList is null, whatever the request held.
            serviceResponse.SetContentAndError( Subject.SelectedGPU, $"Failed to obtain GPU list." );
        }
    }
}
