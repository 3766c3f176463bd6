/*
 * Read-only GET endpoint for the join connection's bandwidth message. The constructor passes the
 * ConnectionViewModel and the name "BandwidthMessage" to BaseEndpoint, and Invoke adds nothing to
 * the response.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[DisplayName("Join Bandwidth")]
	[Get("join/bandwidth_message")]
	[Description("Get the current join bandwidth message.")]
	public sealed class JoinBandwidth : BaseEndpoint<ConnectionViewModel>
	{
		public JoinBandwidth(ConnectionViewModel subject) : base(subject, x => nameof(x.BandwidthMessage)) { }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
		}
	}
}
