/*
 * Read-only GET endpoint for the local status message. The LocalViewModel and the name
 * "StatusMessage" go to BaseEndpoint, and Invoke adds nothing.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Local
{
	[Get("local/status_message")]
	[DisplayName("Local Status")]
	[Description("Gets the current local status message.")]
	public sealed class LocalStatus : BaseEndpoint<LocalViewModel>
	{
		public LocalStatus(LocalViewModel subject) : base(subject, x => nameof(x.StatusMessage)) { }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
		}
	}
}
