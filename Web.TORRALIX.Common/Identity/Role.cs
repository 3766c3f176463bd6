using Microsoft.AspNetCore.Identity;

namespace Web.TORRALIX.Common.Identity;

/// <summary>Represents a user role with identity and claims.</summary>
public class Role : IdentityRole<Guid> {

    /// <summary>
    /// Init-only, so it is set only by the two-argument constructor or an initializer. Otherwise it
    /// is false.
    /// </summary>
    public bool IsSystemRole { get; init; }

    /// <summary>The claims assigned to this role.</summary>
    public List<IdentityRoleClaim<string>> Claims { get; init; }

    /// <summary>Constructs a new instance of a role with a empty Claim list.</summary>
    public Role () {
        // Both named constructors chain here so that Claims is never null.
        Claims = new();
    }

    /// <summary>Constructs a new instance of a role with the given name.</summary>
    /// <param name="name">The name of the role to be represented by this object.</param>
    public Role (string name) : this() {
        Name = name;
        // A null name throws here, before NormalizedName is set. "admin" is stored as "ADMIN".
        NormalizedName = name.ToUpperInvariant();
    }

    /// <summary>Constructs a new instance of a role with the given name.</summary>
    /// <param name="name">The name of the role to be represented by this object.</param>
    public Role (string name, bool isSystemRole) : this() {
        Name = name;
        IsSystemRole = isSystemRole;
        NormalizedName = name.ToUpperInvariant();
    }

    /// <summary>Returns a string that represents the current object.</summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString () {
        // Returns an empty string rather than null when Name is unset.
        if (!string.IsNullOrEmpty(Name)) { return Name; }
        return string.Empty;
    }

}
