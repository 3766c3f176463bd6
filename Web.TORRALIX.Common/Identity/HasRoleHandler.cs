/*
 * Grants a HasRoleRequirement only when the user has a name-identifier claim, that id finds a
 * stored user, and the user manager puts that user in the required role. Any other outcome fails
 * the context.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;

namespace Web.TORRALIX.Common.Identity;

/// <summary>Requirement handler for authorization checks.</summary>
public class HasRoleHandler : AuthorizationHandler<HasRoleRequirement> {

    private readonly UserManager<User> m_userManager;

    public HasRoleHandler (UserManager<User> userManager) {
        m_userManager = userManager;
    }

    protected override async Task HandleRequirementAsync (AuthorizationHandlerContext context, HasRoleRequirement requirement) {
        // SingleOrDefault throws when the principal carries more than one name-identifier claim,
        // so that case ends in an exception rather than a Fail.
        string? userId = context.User.Claims.Where(
            c => c.Type == System.Security.Claims.ClaimTypes.NameIdentifier
        ).SingleOrDefault()?.Value;
        if (userId == null) {
            context.Fail();
            return;
        }
        User? user = await m_userManager.FindByIdAsync(userId);
        if (user == null) {
            context.Fail();
            return;
        }
        bool isInRole = await m_userManager.IsInRoleAsync(user, requirement.Role);
        if (!isInRole) {
            context.Fail();
            return;
        }
        context.Succeed(requirement);
    }

}
