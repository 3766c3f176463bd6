/*
 * Declares token management: generating a token with a memo, an optional expiration and a default
 * length of 64, validating by token or key, listing and removing.
 */
using Web.TORRALIX.Common.Data;

namespace Web.TORRALIX.Common.Services;

public interface ITokenValidationService
{
	IEnumerable<IToken> Tokens { get; }
	bool TryRemoveToken(IToken token);
	bool TryValidateToken(IToken token);
	bool TryValidateToken(string tokenKey, out IToken token);
	IToken GenerateToken(string memo, DateTime? expirationDate, uint length = 64);
}
