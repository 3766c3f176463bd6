/*
 * GET/POST endpoint for the local send groups, a comma-separated list of group names held on the
 * LocalViewModel.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Local
{
	[Get("local/send_groups")]
	[Post("local/send_groups")]
	[DisplayName("Local Send Groups")]
	[Description("Get or set the send TORRALIX Groups where locally the sources from this Bridge will appear in. Will always return the current local send groups.")]
	public sealed class LocalSendGroups : BaseEndpoint<LocalViewModel>
	{
		public LocalSendGroups(LocalViewModel subject) : base(subject, x => nameof(x.SendGroupNames)) { }

		[DisplayName("Send Groups")]
		[Parameter("value", false, "public,test", $"A comma delineated list of send group names.")]
		[Description("When provided on a POST request, the local send groups will be set.")]
		public string SendGroupNames { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			// The text is stored unchanged, without splitting, trimming or checking the individual
			// names, so "public,,test" is accepted as typed. Null or empty keeps the current
			// groups and returns them with the error.
			if (string.IsNullOrEmpty(SendGroupNames) is false)
			{
				Subject.SendGroupNames = SendGroupNames!;
				serviceResponse.SetContent(Subject.SendGroupNames);
			}
			else
			{
				serviceResponse.SetContentAndError(Subject.SendGroupNames, $"Send Groups cannot be null or empty.");
			}
		}
	}
}
