/*
 * POST endpoint that clears the host encryption key by setting it to an empty string on the
 * HostViewModel and replies with a fixed confirmation instead of the key.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host Clear Encryption Key")]
[Description( "Clears the host encryption key on POST." )]
[Post( "host/clear_encryption_key" )]
public sealed class HostClearEncryptionKey(
    HostViewModel subject ) : BaseEndpoint<HostViewModel>( subject, x => x.EncryptionKey )
{
    /// <summary>
    /// HideValue is overridden to true, as HostSetEncryptionKey also does for the same
    /// EncryptionKey selector.
    /// </summary>
    public override Boolean HideValue => true;

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        Subject.EncryptionKey = String.Empty;
        serviceResponse.SetContent( "Host encryption key cleared." );
    }
}
