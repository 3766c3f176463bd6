using System.Security.Cryptography;
using LiteDB;

namespace Web.TORRALIX.Common.Data;

/// <summary>An API key as <see cref="Services.Implementation.TokenValidationService"/> stores it.</summary>
public sealed class Token : IToken
{
	private const string KEY_PREFIX = "TORRALIX-";
	private const string KEY_CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

	public ObjectId Id { get; set; }
	public string Key { get; set; }
	public string Memo { get; set; }

	/// <summary>When the key stops validating; <see cref="DateTime.MaxValue"/> where it does not expire.</summary>
	public DateTime ExpirationDate { get; set; }

	/// <summary>Makes a key of <paramref name="length"/> random characters after the "TORRALIX-" prefix.</summary>
	public static Token GenerateToken(string memo, DateTime? expirationDate, uint length)
	{
		return new Token
		{
			Id = ObjectId.NewObjectId(),
			Key = KEY_PREFIX + RandomNumberGenerator.GetString(KEY_CHARACTERS, (int)length),
			Memo = memo,
			ExpirationDate = expirationDate ?? DateTime.MaxValue
		};
	}

	/// <summary>True for this token's own key while it has not expired.</summary>
	public bool Validate(string key)
	{
		// Expiry is checked before the key comparison.
		return Validate() && key == Key;
	}

	/// <summary>True while the token has not expired.</summary>
	public bool Validate()
	{
		// The MaxValue test comes first, so a key that never expires skips the time-zone
		// conversion; a date of unspecified kind is taken as local time.
		return ExpirationDate == DateTime.MaxValue || ExpirationDate.ToUniversalTime() > DateTime.UtcNow;
	}
}
