/*
 * GET/POST endpoint that reads or sets the join buffer length on the shared ConnectionViewModel.
 * Invoke checks the string parameter and then either stores it or returns the unchanged current
 * value with an error.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Get("join/buffer")]
	[Post("join/buffer")]
	[DisplayName("Join Buffer")]
	[Description("Get or set the join buffer value. Will always return the current join buffer value.")]
	public sealed class JoinBuffer : BaseEndpoint<ConnectionViewModel>
	{
		public JoinBuffer(ConnectionViewModel subject) : base(subject, x => nameof(x.BufferLength)) { }

		[DisplayName("Buffer Length")]
		[Parameter("value", false, "100", "A buffer length value from 0-3000.")]
		[Description("Buffer length value in the range of 0-3000. When provided on a POST request, the join buffer length value will be set.")]
		public string BufferLength { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			var validateLength = string.IsNullOrEmpty(BufferLength) is false;
			// uint.TryParse fails on null, non-digits, negative numbers and values above
			// uint.MaxValue, so "-5" and "abc" both reach the error branch.
			var isNumeric = uint.TryParse(BufferLength, out var length);

			// Example: "250" stores 250 and echoes it. "3001" parses but fails the upper bound, so
			// the old length stays in place.
			if (validateLength && isNumeric && length >= 0 && length <= 3000)
			{
				Subject.BufferLength = length;
				serviceResponse.SetContent(Subject.BufferLength);
			}
			else
			{
				serviceResponse.SetContentAndError(Subject.BufferLength, $"'{BufferLength}' must be in the rage of 0-3000");
			}
		}
	}
}
