/*
 * GET/POST endpoint for the join model's HX output encoder. It takes a number from 0 to 3 and
 * stores it as EOutputEncoderType on BridgeSettings.JoinModel.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Get("join/hx_output_encoder")]
	[Post("join/hx_output_encoder")]
	[DisplayName("Join HX Output Encoder")]
	[Description("Get or set the join HX output encoder. Will always return the current join HX output encoder value.")]
	public sealed class JoinHXOutputEncoder : BaseEndpoint<ConnectionModel>
	{
		public JoinHXOutputEncoder(BridgeSettings subject) : base(subject.JoinModel, x => nameof(x.OutputEncoder)) { }

		[DisplayName("HX Output Encoder")]
		[Parameter("value", false, "0", "0, 1, 2, or 3 where 0 = h.264, 1 = HEVC (h.265), 2 = HEVC 10-bit(h.265), 3 = TORRALIX High Bandwidth (SpeedHQ)")]
		[Description("When provided on a POST request, the join HX output encoder type will be set.")]
		public string HXOutputEncoder { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			var validateVal = string.IsNullOrEmpty(HXOutputEncoder) is false;
			var isUint = uint.TryParse(HXOutputEncoder, out var value);

			// Only 0 through 3 pass. Because the value is a uint, the upper bound does the real
			// filtering. Example: "3" stores (EOutputEncoderType)3, while "4" parses and is then
			// rejected.
			if (validateVal && isUint && value >= 0 && value <= 3)
			{
				Subject.OutputEncoder = (EOutputEncoderType)value;
				// The reply is "number : enum name", for example "0 : " plus the name of member 0.
				// The error branch reports the unchanged current encoder in the same form.
				serviceResponse.SetContent($"{(uint)Subject.OutputEncoder} : {Subject.OutputEncoder}");
			}
			else
			{
				serviceResponse.SetContentAndError($"{(uint)Subject.OutputEncoder} : {Subject.OutputEncoder}", $"'{HXOutputEncoder}' must be 0, 1, 2, or 3 where 0 = h.264, 1 = HEVC (h.265), 2 = HEVC 10-bit(h.265), 3 = TORRALIX High Bandwidth (SpeedHQ).");
			}
		}
	}
}
