/*
 * GET/POST endpoint for the join model's HX inputs-to-encode mode. It takes a number from 0 to 2
 * and stores it as EInputsToEncode on BridgeSettings.JoinModel.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Get("join/hx_inputs_to_encode")]
	[Post("join/hx_inputs_to_encode")]
	[DisplayName("Join HX Inputs to Encode")]
	[Description("Get or set the join HX inputs to encode. Will always return the current join HX inputs to encode value.")]
	public sealed class JoinHXInputsToEncode : BaseEndpoint<ConnectionModel>
	{
		public JoinHXInputsToEncode(BridgeSettings subject) : base(subject.JoinModel, x => nameof(x.InputsToEncode)) { }

		[DisplayName("HX Inputs to Encode")]
		[Parameter("value", false, "0", "0, 1, or 2 where 0 = Only TORRALIX High Bandwidth | HX, 1 = All Sources, and 2 = None (Do Not Transcode)")]
		[Description("When provided on a POST request, the join HX inputs to encode type will be set.")]
		public string HXInputsToEncode { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			var validateVal = string.IsNullOrEmpty(HXInputsToEncode) is false;
			var isUint = uint.TryParse(HXInputsToEncode, out var value);

			// Only 0, 1 and 2 pass. A uint can't be negative, so the upper bound is the check that
			// matters. Example: "1" stores (EInputsToEncode)1, and the reply is "1 : " followed by
			// that enum member's name.
			if (validateVal && isUint && value >= 0 && value <= 2)
			{
				Subject.InputsToEncode = (EInputsToEncode)value;
				// The reply pairs the numeric value with the enum's ToString text. The error
				// branch uses the same format for the unchanged current value.
				serviceResponse.SetContent($"{(uint)Subject.InputsToEncode} : {Subject.InputsToEncode}");
			}
			else
			{
				serviceResponse.SetContentAndError($"{(uint)Subject.InputsToEncode} : {Subject.InputsToEncode}", $"'{HXInputsToEncode}' must be 0, 1, or 2 where 0 = Only TORRALIX High Bandwidth | HX, 1 = All Sources, and 2 = None (Do Not Transcode).");
			}
		}
	}
}
