/*
 * POST endpoint that starts the local bridge through LocalViewModel.StartCommand. It first asks
 * RuntimeInformationService whether the service is already running in some other mode.
 */
using System.ComponentModel;
using System.Reactive;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Application.TORRALIX.Bridge.Service.Services;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;
using ReactiveUI;

namespace Application.TORRALIX.Bridge.Service.Api.Local
{
	[Post("local/start")]
	[DisplayName("Local Start")]
	[Description("Starts the local and returns if the operation succeeded or not.")]
	public sealed class LocalStart : BaseEndpoint<LocalViewModel>
	{
		private readonly RuntimeInformationService m_runtimeInformationService;

		public LocalStart(RuntimeInformationService runtimeInformationService, LocalViewModel subject) : base(subject, x => nameof(x.IsRunning))
		{
			m_runtimeInformationService = runtimeInformationService;
		}

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			// A service running in any mode other than Local blocks the request. If it runs in
			// Local mode, the decision falls through to the subject's own IsRunning check.
			if (m_runtimeInformationService.IsRunning && m_runtimeInformationService.RuntimeMode != RuntimeMode.Local)
			{
				serviceResponse.SetError($"Bridge service is already running in {m_runtimeInformationService.RuntimeMode} mode.");
				return;
			}

			if (Subject.IsRunning is false)
			{
				// Subscribing is what triggers a ReactiveUI command's Execute. The subscription is
				// disposed at once and the command's outcome isn't read, so "Local started." only
				// means the command was issued.
				Subject.StartCommand.Execute().Subscribe().Dispose();
				serviceResponse.SetContent("Local started.");
			}
			else
			{
				serviceResponse.SetError($"Local is already running or incorrectly configured.");
			}
		}
	}
}
