using System.Collections.Concurrent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace Web.TORRALIX.Common.Identity;

/// <summary>Overridden IPolicyProvider that can provide custom implementation of the IAuthorizationPolicyProvider.</summary>
public class AuthorizationPolicyProvider : DefaultAuthorizationPolicyProvider {

    // The policies made here: requests may ask for them and add to them at once.
    private readonly ConcurrentDictionary<string, AuthorizationPolicy> m_policies = new(StringComparer.OrdinalIgnoreCase);

    public AuthorizationPolicyProvider (IOptions<AuthorizationOptions> options) : base(options) {
    }

    /// <summary>
    /// Names the options do not define become a policy requiring a role of that same name. The
    /// case-insensitive cache makes "Admin" and "admin" share one policy, built once.
    /// </summary>
    public override async Task<AuthorizationPolicy?> GetPolicyAsync (string policyName) {
        AuthorizationPolicy? policy = await base.GetPolicyAsync(policyName);
        if (policy == null) {
            // Policy not found, add it
            policy = m_policies.GetOrAdd(policyName, name => new AuthorizationPolicyBuilder()
                .AddRequirements([new HasRoleRequirement(name)])
                .Build());
        }
        return policy;
    }

}
