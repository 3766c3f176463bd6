/*
 * Registers the shared services of the web application on a WebApplicationBuilder. It must run
 * before the builder's Build call, since the service collection cannot change afterwards. The API,
 * webhook, web socket, database and token services are all registered as singletons, and the
 * container resolves their constructor dependencies in any order. Identity and role-based
 * authorization are added only when the settings enable HTTPS.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Web.TORRALIX.Common.Data;
using Web.TORRALIX.Common.Extensions;
using Web.TORRALIX.Common.Identity;
using Web.TORRALIX.Common.Logging;
using Web.TORRALIX.Common.Services;
using Web.TORRALIX.Common.Services.Implementation;

namespace Web.TORRALIX.Common;

public static class TORRALIXCommonServices
{
	public static void Init(IWebApplicationSettings settings, WebApplicationBuilder applicationBuilder)
	{
		// The same existing LogSink instance is registered for injection and is presumably fed by
		// the log provider added next.
		applicationBuilder.Services.AddSingleton(LogSink._Instance);
		applicationBuilder.Logging.AddProvider(new LogSinkProvider());
		applicationBuilder.Services.AddSingleton<IAPIService, APIService>();
		applicationBuilder.Services.AddSingleton<IWebhookService, WebhookService>();
		applicationBuilder.Services.AddSingleton<IWebSocketService, WebSocketService>();
		applicationBuilder.Services.AddSingleton<ILocalDatabaseService, LocalDatabaseService>();
		applicationBuilder.Services.AddSingleton<ITokenValidationService, TokenValidationService>();
		
		if (settings.UseHttps)
		{
			// User and role stores, managers and default token providers are all registered
			// together for the Identity types.
			IdentityBuilder identityBuilder = applicationBuilder.Services.AddIdentity<User, Role>();
			identityBuilder.AddRoleStore<RoleStore<Role>>().AddUserStore<UserStore<User, Role>>().AddUserManager<UserManager<User>>().AddRoleManager<RoleManager<Role>>().AddDefaultTokenProviders();
			applicationBuilder.Services.AddAuthorization(delegate (AuthorizationOptions config) {
				// Each policy is backed by a HasRoleRequirement naming one role, which the
				// HasRoleHandler registered below evaluates.
				config.AddPolicy(Policies.IsValidUser, delegate (AuthorizationPolicyBuilder policy) {
					policy.AddRequirements(new HasRoleRequirement(Roles.USER_ROLE));
				});
				config.AddPolicy(Policies.IsValidUser, delegate (AuthorizationPolicyBuilder policy) {
					policy.AddRequirements(new HasRoleRequirement(Roles.ADMIN_ROLE));
				});
			});
			applicationBuilder.Services.AddTransient<IAuthorizationHandler, HasRoleHandler>();
			applicationBuilder.Services.AddSingleton<IAuthorizationPolicyProvider, AuthorizationPolicyProvider>();
		}
	}
}
