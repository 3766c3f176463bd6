using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;

namespace Web.TORRALIX.Common.Identity;

/// <summary>Provides an abstraction for roles stored in a persistence store.</summary>
/// <typeparam name="TRole" > The type (existing or custom) that derived from <see cref="Role"/></typeparam>
public class RoleStore<TRole> : IRoleClaimStore<TRole> where TRole : Role {

    private readonly LiteDB.ILiteCollection<TRole> m_collection;

    // Gets or sets the <see cref="UserStoreBase.IdentityErrorDescriber"/> for any error that occurred with the current operation.
    public IdentityErrorDescriber ErrorDescriber { get; set; }

    /// <summary>
    /// A null describer falls back to the default set of error messages.
    /// </summary>
    public RoleStore(
        Services.ILocalDatabaseService databaseService,
        IdentityErrorDescriber? describer)
    {
        m_collection = databaseService.GetCollection<TRole>();
        ErrorDescriber = describer ?? new IdentityErrorDescriber();
    }

    /// <summary>Creates a new role in a store as an asynchronous operation.</summary>
    /// <param name="role">The role to create in the store.</param>
    /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications that the operation should be canceled.</param>
    /// <returns>A <see cref="Task{TResult}"/> that represents the <see cref="IdentityResult"/> of the asynchronous query.</returns>
    public async Task<IdentityResult> CreateAsync(TRole role, CancellationToken cancellationToken = default) {
        // Task.Run checks the token only before the work starts; once Insert runs, it completes. A
        // null role surfaces when the task is awaited.
        return await Task.Run(() => {
            if (role == null) {
                throw new ArgumentNullException(nameof(role));
            }
            m_collection.Insert(role);
            return IdentityResult.Success;
        }, cancellationToken);
    }

    /// <summary>Updates a role in a store as an asynchronous operation.</summary>
    /// <param name="role">The role to update in the store.</param>
    /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications that the operation should be canceled.</param>
    /// <returns>A <see cref="Task{TResult}"/> that represents the <see cref="IdentityResult"/> of the asynchronous query.</returns>
    public async Task<IdentityResult> UpdateAsync(TRole role, CancellationToken cancellationToken = default) {
        return await Task.Run(() => {
            if (role == null) {
                throw new ArgumentNullException(nameof(role));
            }
            // Update returns false when no stored role has this Id, giving a failed result with no
            // errors listed.
            bool outcome = m_collection.Update(role.Id, role);
            if (!outcome) {
                return IdentityResult.Failed();
            }
            return IdentityResult.Success;
        }, cancellationToken);
    }

    /// <summary>Deletes a role from the store as an asynchronous operation.</summary>
    /// <param name="role">The role to delete from the store.</param>
    /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications that the operation should be canceled.</param>
    /// <returns>A <see cref="Task{TResult}"/> that represents the <see cref="IdentityResult"/> of the asynchronous query.</returns>
    public async Task<IdentityResult> DeleteAsync(TRole role, CancellationToken cancellationToken = default) {
        return await Task.Run(() => {
            if (role == null) {
                throw new ArgumentNullException(nameof(role));
            }
            // Delete returns false when no stored role has this Id, giving a failed result with no
            // errors listed.
            bool outcome = m_collection.Delete(role.Id);
            if (!outcome) {
                return IdentityResult.Failed();
            }
            return IdentityResult.Success;
        }, cancellationToken);
    }

    public Task<string> GetRoleIdAsync(TRole role, CancellationToken cancellationToken = default) {
        if (role == null) {
            throw new ArgumentNullException(nameof(role));
        }
        // The Guid's text is returned in lower case; FindByIdAsync(string) parses it back, since
        // Guid.TryParse accepts either case.
        return Task.FromResult(role.Id.ToString().ToLowerInvariant());
    }

    public Task<string> GetRoleNameAsync(TRole role, CancellationToken cancellationToken = default) {
        if (role == null) {
            throw new ArgumentNullException(nameof(role));
        }
        return Task.FromResult(role.Name!);
    }

    /// <summary>
    /// Renaming writes the role at once. The UpdateAsync result is dropped, so a role not yet
    /// stored changes only in memory.
    /// </summary>
    public async Task SetRoleNameAsync(TRole role, string roleName, CancellationToken cancellationToken = default) {
        if (role == null) {
            throw new ArgumentNullException(nameof(role));
        }
        // Whitespace-only names are refused like null, both with ArgumentNullException.
        if (string.IsNullOrWhiteSpace(roleName)) {
            throw new ArgumentNullException(nameof(roleName));
        }
        role.Name = roleName;
        await UpdateAsync(role, cancellationToken);
    }

    public Task<string> GetNormalizedRoleNameAsync(TRole role, CancellationToken cancellationToken = default) {
        if (role == null) {
            throw new ArgumentNullException(nameof(role));
        }
        return Task.FromResult(role.NormalizedName!);
    }

    /// <summary>
    /// Same rules as SetRoleNameAsync: whitespace is refused and the role is written at once.
    /// </summary>
    public async Task SetNormalizedRoleNameAsync(TRole role, string normalizedName, CancellationToken cancellationToken = default) {
        if (role == null) {
            throw new ArgumentNullException(nameof(role));
        }
        if (string.IsNullOrWhiteSpace(normalizedName)) {
            throw new ArgumentNullException(nameof(normalizedName));
        }
        role.NormalizedName = normalizedName;
        await UpdateAsync(role, cancellationToken);
    }

    public async Task<TRole?> FindByIdAsync(string roleId, CancellationToken cancellationToken = default) {
        return await Task.Run(() => {
            // A roleId that is not a Guid gives null rather than an exception.
            bool successfulParse = Guid.TryParse(roleId, out Guid id);
            if (!successfulParse) { return null; }
            return m_collection.Find(x => x.Id == id).FirstOrDefault();
        }, cancellationToken);
    }

    public async Task<TRole?> FindByIdAsync(Guid roleId, CancellationToken cancellationToken = default) {
        return await Task.Run(() => {
            return m_collection.Find(x => x.Id == roleId).FirstOrDefault();
        }, cancellationToken);
    }

    public async Task<TRole?> FindByNameAsync(string normalizedName, CancellationToken cancellationToken = default) {
        return await Task.Run(() => {
            if (string.IsNullOrWhiteSpace(normalizedName)) {
                throw new ArgumentNullException(nameof(normalizedName));
            }
            // Compares the normalized name exactly and case-sensitively, so callers pass the
            // normalized form. If several roles share it, the first found is returned.
            return m_collection.Find(x => x.NormalizedName == normalizedName).FirstOrDefault();
        }, cancellationToken);
    }

    public async Task<IList<Claim>> GetClaimsAsync(TRole role, CancellationToken cancellationToken = default) {
        if (role == null) {
            throw new ArgumentNullException(nameof(role));
        }
        // Claims come from the stored copy, not the passed instance, so unsaved claims are not
        // listed. A role missing from the store gives an empty list.
        TRole? storedRole = await FindByIdAsync(role.Id, cancellationToken);
        return storedRole?.Claims.Select(e => new Claim(e.ClaimType!, e.ClaimValue!)).ToList() ?? [];
    }

    public async Task AddClaimAsync(TRole role, Claim claim, CancellationToken cancellationToken = default) {
        if (role == null) {
            throw new ArgumentNullException(nameof(role));
        }
        if (claim == null) {
            throw new ArgumentNullException(nameof(claim));
        }
        IdentityRoleClaim<string> identityClaim = new() {
            ClaimType = claim.Type,
            ClaimValue = claim.Value
        };
        // No duplicate check: adding the same type and value twice stores two entries.
        role.Claims.Add(identityClaim);
        await UpdateAsync(role, cancellationToken);
    }

    public async Task RemoveClaimAsync(TRole role, Claim claim, CancellationToken cancellationToken = default) {
        if (role == null) {
            throw new ArgumentNullException(nameof(role));
        }
        if (claim == null) {
            throw new ArgumentNullException(nameof(claim));
        }
        // Every entry with this type and value goes, including duplicates.
        role.Claims.RemoveAll(x => x.ClaimType == claim.Type && x.ClaimValue == claim.Value);
        await UpdateAsync(role, cancellationToken);
    }

    public void Dispose () { }

}
