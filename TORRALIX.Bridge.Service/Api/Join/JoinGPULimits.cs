/*
 * Read-only GET endpoint for whether the join has reached its GPU encoding limits. The
 * ConnectionViewModel and the name "GPULimitsReached" go to BaseEndpoint, and Invoke writes
 * nothing itself.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Get("join/gpu_limit")]
	[DisplayName("Join GPU Limit")]
	[Description("Gets a boolean to represent if the join has reached its GPU encoding limits or not.")]
	public sealed class JoinGPULimits : BaseEndpoint<ConnectionViewModel>
	{
		public JoinGPULimits(ConnectionViewModel subject) : base(subject, x => nameof(x.GPULimitsReached)) { }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
		}
	}
}
