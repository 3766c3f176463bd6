/*
 * Implements ASP.NET Core Identity's user, password and role stores over two LiteDB collections
 * from the database service. Users are inserted, updated and deleted by their Guid id. Role
 * membership is a list of role ids kept on the user itself, resolved against the role collection
 * by normalized name. The setters and role methods only change the object in memory, so those
 * changes reach the database when UpdateAsync stores the user.
 */
using Microsoft.AspNetCore.Identity;

namespace Web.TORRALIX.Common.Identity;

/// <summary>Provides an abstraction for users, their passwords and their roles stored in a persistence store.</summary>
/// <typeparam name="TUser">The type (existing or custom) that derived from <see cref="User"/></typeparam>
/// <typeparam name="TRole">The type (existing or custom) that derived from <see cref="Role"/></typeparam>
public class UserStore<TUser, TRole> : IUserPasswordStore<TUser>, IUserRoleStore<TUser> where TUser : User where TRole : Role {

    private readonly LiteDB.ILiteCollection<TUser> m_collection;
    private readonly LiteDB.ILiteCollection<TRole> m_roles;

    /// <summary>
    /// One collection per type argument, both taken from the same database service.
    /// </summary>
    public UserStore(Services.ILocalDatabaseService databaseService) {
        m_collection = databaseService.GetCollection<TUser>();
        m_roles = databaseService.GetCollection<TRole>();
    }

    /// <summary>
    /// Inserts the user keyed by the Guid Id that User's constructor already set; the cancellation
    /// token is not observed by any method here.
    /// </summary>
    public Task<IdentityResult> CreateAsync(TUser user, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        m_collection.Insert(user);
        return Task.FromResult(IdentityResult.Success);
    }

    public Task<IdentityResult> UpdateAsync(TUser user, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        // LiteDB's Update returns false when no document has that id, which becomes a failed
        // IdentityResult with no error descriptions.
        return Task.FromResult(m_collection.Update(user.Id, user) ? IdentityResult.Success : IdentityResult.Failed());
    }

    public Task<IdentityResult> DeleteAsync(TUser user, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        // As with Update, a missing id gives a failed result rather than an exception.
        return Task.FromResult(m_collection.Delete(user.Id) ? IdentityResult.Success : IdentityResult.Failed());
    }

    public Task<TUser?> FindByIdAsync(string userId, CancellationToken cancellationToken = default) {
        // A string that is not a Guid, including an empty one, finds no user instead of throwing.
        if (!Guid.TryParse(userId, out Guid id)) { return Task.FromResult<TUser?>(null); }
        return Task.FromResult<TUser?>(m_collection.FindById(id));
    }

    public Task<TUser?> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken = default) {
        // Compares the stored normalized name exactly; null comes back when no user matches.
        return Task.FromResult<TUser?>(m_collection.FindOne(x => x.NormalizedUserName == normalizedUserName));
    }

    public Task<string> GetUserIdAsync(TUser user, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        return Task.FromResult(user.Id.ToString());
    }

    public Task<string?> GetUserNameAsync(TUser user, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        return Task.FromResult(user.UserName);
    }

    public Task SetUserNameAsync(TUser user, string? userName, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        user.UserName = userName;
        return Task.CompletedTask;
    }

    public Task<string?> GetNormalizedUserNameAsync(TUser user, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        return Task.FromResult(user.NormalizedUserName);
    }

    public Task SetNormalizedUserNameAsync(TUser user, string? normalizedName, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        user.NormalizedUserName = normalizedName;
        return Task.CompletedTask;
    }

    public Task SetPasswordHashAsync(TUser user, string? passwordHash, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        user.PasswordHash = passwordHash;
        return Task.CompletedTask;
    }

    public Task<string?> GetPasswordHashAsync(TUser user, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        return Task.FromResult(user.PasswordHash);
    }

    public Task<bool> HasPasswordAsync(TUser user, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        // Only a null hash counts as having no password; an empty hash string still reports true.
        return Task.FromResult(user.PasswordHash is not null);
    }

    public Task AddToRoleAsync(TUser user, string normalizedRoleName, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        // An unknown role throws rather than returning a failed result. Adding the same role twice
        // stores its id twice in the list.
        TRole role = FindRole(normalizedRoleName) ?? throw new InvalidOperationException($"Role {normalizedRoleName} does not exist.");
        user.Roles.Add(role.Id);
        return Task.CompletedTask;
    }

    public Task RemoveFromRoleAsync(TUser user, string normalizedRoleName, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        // A missing role, or one the user lacks, changes nothing; List.Remove drops only the first
        // copy of a duplicated id.
        if (FindRole(normalizedRoleName) is TRole role) {
            user.Roles.Remove(role.Id);
        }
        return Task.CompletedTask;
    }

    public Task<IList<string>> GetRolesAsync(TUser user, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        // Reads every role and keeps those whose id is in the user's list, returning each role's
        // Name.
        IList<string> roles = m_roles.FindAll().Where(x => user.Roles.Contains(x.Id)).Select(x => x.Name!).ToList();
        return Task.FromResult(roles);
    }

    public Task<bool> IsInRoleAsync(TUser user, string normalizedRoleName, CancellationToken cancellationToken = default) {
        ArgumentNullException.ThrowIfNull(user);
        // False both when the role does not exist and when the user is not in it.
        return Task.FromResult(FindRole(normalizedRoleName) is TRole role && user.Roles.Contains(role.Id));
    }

    public Task<IList<TUser>> GetUsersInRoleAsync(string normalizedRoleName, CancellationToken cancellationToken = default) {
        // Scans every user in the collection; an unknown role gives an empty list.
        IList<TUser> users = FindRole(normalizedRoleName) is TRole role
            ? m_collection.FindAll().Where(x => x.Roles.Contains(role.Id)).ToList()
            : [];
        return Task.FromResult(users);
    }

    private TRole? FindRole(string normalizedRoleName) {
        // Matches NormalizedName, so callers must pass names already normalized, as Identity's
        // managers do.
        return m_roles.FindOne(x => x.NormalizedName == normalizedRoleName);
    }

    public void Dispose () { }

}
