/*
 * GET/POST endpoint for the comma-separated list of join group names held on the
 * ConnectionViewModel.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Get("join/groups")]
	[Post("join/groups")]
	[DisplayName("Join Groups")]
	[Description("Get or set the join groups to share. Will always return the current join groups.")]
	public sealed class JoinGroups : BaseEndpoint<ConnectionViewModel>
	{
		public JoinGroups(ConnectionViewModel subject) : base(subject, x => nameof(x.GroupNames)) { }

		[DisplayName("Groups")]
		[Parameter("value", false, "public,test", $"A comma delineated list of group names.")]
		[Description("When provided on a POST request, the join groups will be set.")]
		public string GroupNames { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			// The string is stored exactly as given, without splitting or trimming, so "public,
			// test" keeps its space. Null or empty leaves the current groups unchanged and returns
			// them together with the error.
			if (string.IsNullOrEmpty(GroupNames) is false)
			{
				Subject.GroupNames = GroupNames!;
				serviceResponse.SetContent(Subject.GroupNames);
			}
			else
			{
				serviceResponse.SetContentAndError(Subject.GroupNames, $"Groups cannot be null or empty.");
			}
		}
	}
}
