/*
 * POST endpoint that acts only while LocalViewModel reports IsRunning, executing
 * Subject.StartCommand with the same subscribe-and-dispose call as LocalStart. Otherwise it
 * returns an error without touching the subject.
 */
using System.ComponentModel;
using System.Reactive;
using Application.TORRALIX.Bridge.Common.ViewModels;
using ReactiveUI;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Local
{
	[Post("local/stop")]
	[DisplayName("Local Stop")]
	[Description("Stops the local if the local was running. Returns if the operation succeeded or not.")]
	public sealed class LocalStop : BaseEndpoint<LocalViewModel>
	{
		public LocalStop(LocalViewModel subject) : base(subject, x => nameof(x.IsShuttingDown)) { }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			if (Subject.IsRunning)
			{
				Subject.StartCommand.Execute().Subscribe().Dispose();
				serviceResponse.SetContent("Local stopped.");
			}
			else
			{
				serviceResponse.SetError($"Local is not running or failed to stop.");
			}
		}
	}
}
