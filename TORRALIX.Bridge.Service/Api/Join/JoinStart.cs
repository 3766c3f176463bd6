/*
 * POST endpoint that starts the join connection. It first asks RuntimeInformationService whether
 * the bridge already runs in another runtime mode, and refuses if so. After that it starts only
 * when the ConnectionViewModel's start command can execute and the join is not yet running, and it
 * replies with a message or an error.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;
using Application.TORRALIX.Bridge.Service.Services;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join;

[DisplayName("Join Start")]
[Description( "Starts the join and returns if the operation succeeded or not." )]
[Post( "join/start" )]
public sealed class JoinStart(
    RuntimeInformationService runtimeInformationService,
    ConnectionViewModel subject ) : BaseEndpoint<ConnectionViewModel>( subject, x => x.IsRunning )
{
    // ReSharper disable once SuggestBaseTypeForParameterInConstructor
    private readonly RuntimeInformationService m_runtimeInformationService = runtimeInformationService;

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        // This stops two modes from running at once: a service already running in Join mode falls
        // through to the checks below, while any other running mode is refused.
        if ( m_runtimeInformationService.IsRunning && m_runtimeInformationService.RuntimeMode != Common.Data.RuntimeMode.Join )
        {
            serviceResponse.SetError( $"Bridge service is already running in {m_runtimeInformationService.RuntimeMode} mode." );
        }
        else if ( Subject.CanExecuteStartCommand && !Subject.IsRunning )
        {
            // Execute only builds an observable; subscribing is what runs the command, and the
            // subscription is dropped at once, so the reply does not wait on the command's
            // outcome.
            Subject.StartCommand.Execute().Subscribe().Dispose();
            serviceResponse.SetContent( "Join started." );
        }
        else
        {
            // Covers both a join that is already running and a start command that cannot execute.
            serviceResponse.SetError( "Join is already running or incorrectly configured." );
        }
    }
}
