/*
 * GET/POST endpoint for the join model's HX quality number, bound to BridgeSettings.JoinModel and
 * limited to 10 through 400.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Get("join/hx_quality")]
	[Post("join/hx_quality")]
	[DisplayName("Join HX Quality")]
	[Description("Get or set the join HX quality setting. Will always return the current join HX quality setting value.")]
	public sealed class JoinHXQuality : BaseEndpoint<ConnectionModel>
	{
		public JoinHXQuality(BridgeSettings subject) : base(subject.JoinModel, x => nameof(x.Quality)) { }

		[DisplayName("HX Quality")]
		[Parameter("value", false, "100", "A value between 10 and 400 with 10 being the lowest quality.")]
		[Description("When provided on a POST request, the join HX quality setting will be set.")]
		public string HXQuality { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			var validateVal = string.IsNullOrEmpty(HXQuality) is false;
			var isUint = uint.TryParse(HXQuality, out var value);

			// The range is 10-400 inclusive: "10" and "400" are stored, while "9" or "401" parse
			// but are rejected. On rejection the current quality is returned with the error.
			if (validateVal && isUint && value >= 10 && value <= 400)
			{
				Subject.Quality = value;
				serviceResponse.SetContent(Subject.Quality);
			}
			else
			{
				serviceResponse.SetContentAndError(Subject.Quality, $"'{HXQuality}' must be in the range of 10-400.");
			}
		}
	}
}
