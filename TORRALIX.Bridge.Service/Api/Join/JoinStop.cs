/*
 * POST endpoint that stops a running join by executing the ConnectionViewModel's StartCommand
 * while IsRunning is true. It replies with a confirmation or an error.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join;

[DisplayName("Join Stop")]
[Description( "Stops the join if the join was running. Returns if the operation succeeded or not." )]
[Post( "join/stop" )]
public sealed class JoinStop(
    ConnectionViewModel subject ) : BaseEndpoint<ConnectionViewModel>( subject, x => x.IsShuttingDown )
{
    protected override void Invoke( ServiceResponse serviceResponse )
    {
        // Both tests are required; a join that is not running is reported as an error instead of
        // running the command.
        if ( Subject.CanExecuteStartCommand && Subject.IsRunning )
        {
            // This is the same StartCommand JoinStart uses, run only while IsRunning is true; the
            // subscription is disposed at once, without waiting for the result.
            Subject.StartCommand.Execute().Subscribe().Dispose();
            serviceResponse.SetContent( "Join stopped." );
        }
        else
        {
            serviceResponse.SetError( "Join is not running or failed to stop." );
        }
    }
}
