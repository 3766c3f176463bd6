/*
 * POST-only endpoint that wipes the join encryption key by setting it to an empty string. It
 * replies with a fixed confirmation and never returns a key value.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Post("join/clear_encryption_key")]
	[DisplayName("Join Clear Encryption Key")]
	[Description("Clears the join encryption key when called.")]
	public sealed class JoinClearEncryptionKey : BaseEndpoint<ConnectionViewModel>
	{
		public JoinClearEncryptionKey(ConnectionViewModel subject) : base(subject, x => nameof(x.EncryptionKey)) { }
		/// <summary>
		/// Overrides the base HideValue flag to true for this key endpoint; BaseEndpoint decides
		/// what that flag hides.
		/// </summary>
		public override bool HideValue => true;

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			Subject.EncryptionKey = string.Empty;
			serviceResponse.SetContent("Join encryption key cleared.");
		}
	}
}
