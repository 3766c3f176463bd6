using LiteDB;

namespace Web.TORRALIX.Common.Services;

/// <summary>The service's LiteDB database.</summary>
public interface ILocalDatabaseService : ILiteDatabase
{
}
