/*
 * GET/POST endpoint for the TORRALIX4 compatibility flag of the join ConnectionModel. Unlike the
 * view-model endpoints, its constructor takes BridgeSettings and binds to its JoinModel, so writes
 * land directly on that settings object.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Get("join/hx_torralix4_compatibility_mode")]
	[Post("join/hx_torralix4_compatibility_mode")]
	[DisplayName("Join HX TORRALIX4 Compatibility Mode")]
	[Description("Get or set the join HX TORRALIX4 compatibility mode. Will always return the current join HX TORRALIX4 compatibility mode value.")]
	public sealed class JoinHXCompatibilityMode : BaseEndpoint<ConnectionModel>
	{
		public JoinHXCompatibilityMode(BridgeSettings subject) : base(subject.JoinModel, x => nameof(x.TORRALIX4CompatibilityMode)) { }

		[DisplayName("HX TORRALIX4 Compatibility Mode")]
		[Parameter("value", false, "false", "A boolean to enable or disable TORRALIX4 compatibility mode.")]
		[Description("When provided on a POST request, the join HX TORRALIX4 compatibility mode will be set.")]
		public string TORRALIX4CompatibilityMode { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			var validateValue = string.IsNullOrEmpty(TORRALIX4CompatibilityMode) is false;
			// bool.TryParse accepts "true" or "false" in any letter case, with surrounding
			// whitespace allowed. "1", "yes" or an empty value fail and fall to the error branch,
			// which echoes the unchanged flag.
			var isBool = bool.TryParse(TORRALIX4CompatibilityMode, out var value);

			if (validateValue && isBool)
			{
				Subject.TORRALIX4CompatibilityMode = value;
				serviceResponse.SetContent(Subject.TORRALIX4CompatibilityMode);
			}
			else
			{
				serviceResponse.SetContentAndError(Subject.TORRALIX4CompatibilityMode, $"'{TORRALIX4CompatibilityMode}' is not a valid value.");
			}
		}
	}
}
