/*
 * GET/POST endpoint for the join bridge name held on the ConnectionViewModel.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Get("join/bridge_name")]
	[Post("join/bridge_name")]
	[DisplayName("Join Bridge Name")]
	[Description("Get or set the join bridge name. Will always return the current join bridge name.")]
	public sealed class JoinName : BaseEndpoint<ConnectionViewModel>
	{
		public JoinName(ConnectionViewModel subject) : base(subject, x => nameof(x.BridgeName)) { }

		[DisplayName("Bridge Name")]
		[Parameter("value", false, "My Bridge Name", "Any string value.")]
		[Description("When provided on a POST request, the join bridge name will be set.")]
		public string BridgeName { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			// Any non-empty string is stored as given, including one made only of spaces. Null or
			// empty keeps the current name and returns it with the error.
			if (string.IsNullOrEmpty(BridgeName) is false)
			{
				Subject.BridgeName = BridgeName!;
				serviceResponse.SetContent(Subject.BridgeName);
			}
			else
			{
				serviceResponse.SetContentAndError(Subject.BridgeName, $"Bridge Name cannot be null or empty.");
			}
		}
	}
}
