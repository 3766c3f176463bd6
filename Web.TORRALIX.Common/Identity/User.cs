using Microsoft.AspNetCore.Identity;

namespace Web.TORRALIX.Common.Identity;

/// <summary>Represents a user of the web UI.</summary>
public class User : IdentityUser<Guid> {

    /// <summary>The ids of the roles this user is in.</summary>
    public List<Guid> Roles { get; init; }

    /// <summary>Constructs a new instance of a user with no roles.</summary>
    public User () {
        // The Id is set at construction, so a user has its key before it is inserted.
        Id = Guid.NewGuid();
        Roles = new();
    }

    /// <summary>Constructs a new instance of a user with the given name.</summary>
    /// <param name="userName">The user name.</param>
    public User (string userName) : this() {
        UserName = userName;
    }

}
