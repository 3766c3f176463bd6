using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace Web.TORRALIX.Common.Identity;

/// <summary>Overridden IPolicyProvider that can provide custom implementation of the IAuthorizationPolicyProvider.</summary>
public class AuthorizationPolicyProvider : DefaultAuthorizationPolicyProvider {

    private readonly AuthorizationOptions m_options;

    public AuthorizationPolicyProvider (IOptions<AuthorizationOptions> options) : base(options) {
        m_options = options.Value;
    }

    public override async Task<AuthorizationPolicy?> GetPolicyAsync (string policyName) {
        AuthorizationPolicy? policy = await base.GetPolicyAsync(policyName);
        if (policy == null) {
            // Policy not found, add it
            policy = new AuthorizationPolicyBuilder()
                .AddRequirements([new HasRoleRequirement(policyName)])
                .Build();
            m_options.AddPolicy(policyName, policy);
        }
        return policy;
    }

}
