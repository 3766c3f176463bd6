/*
 * GET/POST endpoint for the join target's IPv4 address. The value is parsed with
 * System.Net.IPAddress and saved as re-formatted text on the ConnectionViewModel.
 */
using System.ComponentModel;
using System.Net;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Get("join/ip_address")]
	[Post("join/ip_address")]
	[DisplayName("Join IP Address")]
	[Description("Get or set the join IP address. Will always return the current join IP address.")]
	public sealed class JoinIPAddress : BaseEndpoint<ConnectionViewModel>
	{
		public JoinIPAddress(ConnectionViewModel subject) : base(subject, x => nameof(x.IPAddressString)) { }

		[DisplayName("IP Address")]
		[Parameter("value", false, "127.0.0.1", "IP Address in IPv4 dotted-quad notation: '127.0.0.1'. Also accepts shorthand and bit notations: '10.1.010' => '10.1.0.8'.")]
		[Description("When provided on a POST request, the join IP address will be set.")]
		public string IPAddress { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			// Any ':' rejects the input before parsing, which keeps IPv6 text such as "::1" out
			// even though IPAddress.TryParse would accept it.
			var validateIpAddress = string.IsNullOrEmpty(IPAddress) is false && IPAddress.Contains(':') is false;

			// The type is written as System.Net.IPAddress in full because the IPAddress property
			// shadows that name inside this class.
			if (validateIpAddress && System.Net.IPAddress.TryParse(IPAddress, out var ipAddress))
			{
				// The parsed address is stored as re-formatted text, so shorthand input is saved
				// in dotted-quad form rather than as typed.
				Subject.IPAddressString = ipAddress.MapToIPv4().ToString();
				serviceResponse.SetContent(Subject.IPAddressString);
			}
			else
			{
				serviceResponse.SetContentAndError(Subject.IPAddressString, $"'{IPAddress}' must be in IPv4 dotted-quad notation: '127.0.0.1' or shorthand / bit notations: '10.1.010' => '10.1.0.8'.");
			}
		}
	}
}
