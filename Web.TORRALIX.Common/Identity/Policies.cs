/*
 * Names one policy and builds it; the built policy asks only for an authenticated user and does no
 * role check.
 */
using Microsoft.AspNetCore.Authorization;

namespace Web.TORRALIX.Common.Identity;

/// <summary>Constants for the policy name.</summary>
public static class Policies {

    public const string IsValidUser = "user_policy";

    public static AuthorizationPolicy IsValidUserPolicy () {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .Build();
    }

}
