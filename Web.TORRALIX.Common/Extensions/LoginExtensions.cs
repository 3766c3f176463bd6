using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Web.TORRALIX.Common.Identity;

namespace Web.TORRALIX.Common.Extensions;

public static class LoginExtensions
{
	/// <summary>
	/// Serves <c>POST /LoginInternal</c>, where the Login page's form posts its user name and password: signs the user in
	/// and redirects to <c>/</c>, which shows the login form again where the sign-in failed.
	/// </summary>
	public static void MapLoginInternal(this WebApplication application)
	{
		application.MapPost("/LoginInternal", async (HttpContext context, SignInManager<User> signInManager) =>
		{
			IFormCollection form = await context.Request.ReadFormAsync();
			// The cookie is not persistent and a failed attempt does not count toward lockout;
			// either outcome redirects to /.
			await signInManager.PasswordSignInAsync(form["Username"].ToString(), form["Password"].ToString(), false, false);
			return Results.Redirect("/");
		});
	}
}
