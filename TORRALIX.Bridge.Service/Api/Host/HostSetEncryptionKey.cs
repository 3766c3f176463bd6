/*
 * POST endpoint that stores a new host encryption key on the HostViewModel. Any non-empty string
 * is accepted as given. The reply is a fixed message, and neither success nor failure sends any
 * key value back.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host Set Encryption Key")]
[Description( "Sets the host's encryption key on POST." )]
[Post( "host/set_encryption_key" )]
public sealed class HostSetEncryptionKey(
    HostViewModel subject ) : BaseEndpoint<HostViewModel>( subject, x => x.EncryptionKey )
{
    /// <summary>
    /// HideValue is true here, matching HostClearEncryptionKey, which works on the same
    /// EncryptionKey selector.
    /// </summary>
    public override Boolean HideValue => true;

    [DisplayName("Encryption Key")]
    [Description( "Returns success on setting the encryption key. Does not return the current encryption key value." )]
    [Parameter( "value", false, "some encryption key", "The encryption key string value." )]
    public String EncryptionKey { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        // Unlike the other setters, a failure here calls SetError alone with no current value, so
        // the key never appears in the response.
        if ( String.IsNullOrEmpty( EncryptionKey ) )
        {
            serviceResponse.SetError( "Provided value was null." );
        }
        else
        {
            // Nothing beyond non-emptiness is required of the key before it replaces the stored
            // one.
            Subject.EncryptionKey = EncryptionKey;
            serviceResponse.SetContent( "Host encryption key set." );
        }
    }
}
