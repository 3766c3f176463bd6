/*
 * Read-only view of a stored API key, with its id, memo and expiry.
 */
using LiteDB;

namespace Web.TORRALIX.Common.Data;

/// <summary>An API key.</summary>
public interface IToken
{
	ObjectId Id { get; }
	string Key { get; }
	string Memo { get; }
	DateTime ExpirationDate { get; }
}
