/*
 * POST-only endpoint that stores a new join encryption key on the ConnectionViewModel. It confirms
 * with a fixed message and never echoes the key.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join
{
	[Post("join/set_encryption_key")]
	[DisplayName("Join Set Encryption Key")]
	[Description("Sets the join encryption key on POST.")]
	public sealed class JoinSetEncryptionKey : BaseEndpoint<ConnectionViewModel>
	{
		public JoinSetEncryptionKey(ConnectionViewModel subject) : base(subject, x => nameof(x.EncryptionKey)) { }
		/// <summary>
		/// HideValue is overridden to true, as in JoinClearEncryptionKey; BaseEndpoint decides its
		/// effect.
		/// </summary>
		public override bool HideValue => true;

		[DisplayName("Encryption Key")]
		[Parameter("value", false, "some encryption key", "The encryption key string value.")]
		[Description("Returns success on setting the encryption key. Does not return the current encryption key value.")]
		public string EncryptionKey { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			// Null and empty both end here with an error only, and the early return leaves the
			// existing key untouched. Unlike the other setters, no current value goes into the
			// response.
			if (string.IsNullOrEmpty(EncryptionKey))
			{
				serviceResponse.SetError("Provided value was null.");
				return;
			}

			Subject.EncryptionKey = EncryptionKey;
			serviceResponse.SetContent("Join encryption key set.");
		}
	}
}
