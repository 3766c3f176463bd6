/*
 * Checks API keys against tokens stored in the local LiteDB database and creates and removes those
 * tokens. Every check reads the collection anew, so tokens added or deleted elsewhere take effect
 * on the next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using Web.TORRALIX.Common.Data;

namespace Web.TORRALIX.Common.Services.Implementation;

internal class TokenValidationService : ITokenValidationService
{
	#region properties
	/// <summary>
	/// Runs a full collection read each time it is enumerated.
	/// </summary>
	public IEnumerable<IToken> Tokens => m_tokenCollection.FindAll();
	#endregion
	#region member variables
	private readonly ILiteCollection<Token> m_tokenCollection;
	#endregion
	#region constructor
	//********************************************************************
	public TokenValidationService(ILocalDatabaseService databaseService)
	//********************************************************************
	{
		// With no name given, LiteDB names the collection after the Token type.
		m_tokenCollection = databaseService.GetCollection<Token>();
	}
	#endregion
	#region implementation
	//**************************************************************************
	public bool TryValidateToken(string tokenKey, out IToken tokenValue)
	//**************************************************************************
	{
		tokenValue = null;
		if (tokenKey == null)
		{
			return false;
		}

		// Loads every stored token and asks each to Validate the key; the first match wins, so
		// cost grows with the token count.
		tokenValue = m_tokenCollection.FindAll().FirstOrDefault(x => x.Validate(tokenKey));
		return tokenValue != null;
	}


	//******************************************************
	public bool TryValidateToken(IToken token)
	//******************************************************
	{
		if (token == null)
		{
			return false;
		}
		// A token missing from the database gives false, even if the passed object would validate
		// on its own.
		return m_tokenCollection.FindById(token.Id)?.Validate() ?? false;
	}


	//******************************************************
	public IToken GenerateToken(string memo, DateTime? expirationDate, uint length = 64u)
	//******************************************************
	{
		Token token = Token.GenerateToken(memo, expirationDate, length);
		// The token is stored before it is returned, so the caller gets a key that already
		// validates.
		m_tokenCollection.Insert(token);
		return token;
	}


	//******************************************************
	public bool TryRemoveToken(IToken token)
	//******************************************************
	{
		return m_tokenCollection.Delete(token.Id);
	}
	#endregion
}
