/*
 * Holds the role name that HasRoleHandler checks the user against; a null role is rejected at
 * construction.
 */
using Microsoft.AspNetCore.Authorization;

namespace Web.TORRALIX.Common.Identity;

/// <summary>Requirement descriptor for Roles.</summary>
public class HasRoleRequirement : IAuthorizationRequirement {

    public readonly string Role;

    public HasRoleRequirement (string role) {
        Role = role ?? throw new ArgumentNullException(nameof(role));
    }

}
