/*
 * Opens a LiteDB file under the machine-wide application data folder and exposes it through
 * ILocalDatabaseService. Every member after the constructor forwards straight to the single
 * LiteDatabase instance, so callers share one connection and one file. Other services get their
 * collections from it: tokens and webhooks each come from GetCollection<T>(). The database file
 * stays open until Dispose is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LiteDB;

namespace Web.TORRALIX.Common.Services.Implementation;

/// <summary>
/// Registered as a singleton, so the container creates one instance and disposes it when the
/// container itself is disposed.
/// </summary>
internal class LocalDatabaseService :
	ILocalDatabaseService
{
	/// <summary>
	/// The folder is shared by all users of the machine. It resolves per platform, for example
	/// under ProgramData on Windows.
	/// </summary>
	public static readonly string _BASE_PATH = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "TORRALIX/TORRALIX Bridge Service");
	/// <summary>
	/// Every forwarding member below depends on this field. It is assigned once in the constructor
	/// and never replaced.
	/// </summary>
	private readonly LiteDatabase m_database;

	public LocalDatabaseService()
	{
		// The folder must exist before LiteDB opens the file inside it. Directory.CreateDirectory
		// also creates both nested folder levels when they are missing.
		if (!Directory.Exists(_BASE_PATH))
		{
			Directory.CreateDirectory(_BASE_PATH);
		}
		// LiteDB creates data.db on first use and reopens the same file on later starts, so stored
		// tokens and webhooks survive restarts.
		m_database = new LiteDatabase(Path.Combine(_BASE_PATH, "data.db"));
	}

	/// <summary>
	/// After this call, every forwarding member works on a disposed database. Only the owner,
	/// normally the container, should call it.
	/// </summary>
	public void Dispose()
	{
		m_database.Dispose();
	}

	#region implementation
	//******************************
	public BsonMapper Mapper => m_database.Mapper;
	//******************************
	//******************************
	public Collation Collation => m_database.Collation;
	//******************************
	//******************************
	public ILiteStorage<string> FileStorage => m_database.FileStorage;
	//******************************
	//******************************
	public bool UtcDate { get => m_database.UtcDate; set => m_database.UtcDate = value; }
	//******************************
	//******************************
	public TimeSpan Timeout { get => m_database.Timeout; set => m_database.Timeout = value; }
	//******************************
	//******************************
	public long LimitSize { get => m_database.LimitSize; set => m_database.LimitSize = value; }
	//******************************
	//******************************
	public int UserVersion { get => m_database.UserVersion; set => m_database.UserVersion = value; }
	//******************************
	//******************************
	public int CheckpointSize { get => m_database.CheckpointSize; set => m_database.CheckpointSize = value; }
	//******************************
	//******************************
	public bool Commit() => m_database.Commit();
	//******************************
	//******************************
	public void Checkpoint() => m_database.Checkpoint();
	//******************************
	//******************************
	public bool Rollback() => m_database.Rollback();
	//******************************
	//******************************
	public bool BeginTrans() => m_database.BeginTrans();
	//******************************
	//******************************
	public BsonValue Pragma(string name) => m_database.Pragma(name);
	//******************************
	//******************************
	public bool DropCollection(string name) => m_database.DropCollection(name);
	//******************************
	//******************************
	public ILiteCollection<T> GetCollection<T>() => m_database.GetCollection<T>();
	//******************************
	//******************************
	public bool CollectionExists(string name) => m_database.CollectionExists(name);
	//******************************
	//******************************
	public long Rebuild(LiteDB.Engine.RebuildOptions options = null) => m_database.Rebuild(options);
	//******************************
	//******************************
	public IEnumerable<string> GetCollectionNames() => m_database.GetCollectionNames();
	//******************************
	//******************************
	public BsonValue Pragma(string name, BsonValue value) => m_database.Pragma(name, value);
	//******************************
	//******************************
	public ILiteCollection<T> GetCollection<T>(BsonAutoId autoId) => m_database.GetCollection<T>(autoId);
	//******************************
	//******************************
	public IBsonDataReader Execute(string command, params BsonValue[] args) => m_database.Execute(command, args);
	//******************************
	//******************************
	public bool RenameCollection(string oldName, string newName) => m_database.RenameCollection(oldName, newName);
	//******************************
	//******************************
	public IBsonDataReader Execute(string command, BsonDocument parameters = null) => m_database.Execute(command, parameters);
	//******************************
	//******************************
	public IBsonDataReader Execute(TextReader commandReader, BsonDocument parameters = null) => m_database.Execute(commandReader, parameters);
	//******************************
	//******************************
	public ILiteCollection<T> GetCollection<T>(string name, BsonAutoId autoId = BsonAutoId.ObjectId) => m_database.GetCollection<T>(name, autoId);
	//******************************
	//******************************
	public ILiteCollection<BsonDocument> GetCollection(string name, BsonAutoId autoId = BsonAutoId.ObjectId) => m_database.GetCollection(name, autoId);
	//******************************
	//******************************
	public ILiteStorage<TFileId> GetStorage<TFileId>(string filesCollection = "_files", string chunksCollection = "_chunks") => m_database.GetStorage<TFileId>(filesCollection, chunksCollection);
	#endregion
}
