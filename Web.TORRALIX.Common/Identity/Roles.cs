namespace Web.TORRALIX.Common.Identity;

/// <summary>Congregator class for role names</summary>
public class Roles {

    /// <summary>
    /// Passed through the Role constructors, these get upper-cased normalized names, e.g. "USER"
    /// and "ADMIN".
    /// </summary>
    public const string USER_ROLE = "user";
    public const string ADMIN_ROLE = "admin";

}
