/*
 * Renders the /login page as a hand-built Blazor render tree of Radzen components. On
 * initialization it looks up the fixed "admin" user. If that user exists, the panel shows a login
 * form that posts to /LoginInternal; otherwise it shows a form for setting the admin password.
 * Submitting that form creates the user, the admin role and the role assignment in that order,
 * deleting what was already created if a later step fails. It then looks the user up again so the
 * next render switches to the login form.
 */
#pragma warning disable CA1812

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Radzen;
using Radzen.Blazor;
using Web.TORRALIX.Common.Identity;

namespace Application.TORRALIX.Bridge.Service.Pages;

[Route("/login")]
public class Login : ComponentBase
{
    /// <summary>
    /// HasAdminAccount stays false until OnInitializedAsync sets it, so a render that happens
    /// before the lookup finishes shows the password form.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (HasAdminAccount)
        {
            BuildPanel(builder, 0, BuildLoginForm);
            return;
        }

        // Starting this branch at sequence 10 instead of 0 gives the two panels different frame
        // sequence numbers, so the renderer treats a switch between them as a replacement rather
        // than a patch.
        BuildPanel(builder, 10, BuildAdminPasswordForm);
    }

    /// <summary>
    /// Nests a row, a column, a stack and two cards, with the header in the first card and the
    /// supplied content in the second. The outer builder uses sequence through sequence+3, while
    /// each nested fragment numbers its own frames from 0.
    /// </summary>
    private static void BuildPanel(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<RadzenRow>(sequence);
        builder.AddComponentParameter(sequence + 1, "Gap", "0");
        builder.AddComponentParameter(sequence + 2, "Class", "rz-my-12 rz-mx-auto rz-border-radius-6 rz-shadow-10 justify-content-md-center");
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(row =>
        {
            // The column spans 4 of 12 grid units on large and medium screens and 8 on small ones.
            row.OpenComponent<RadzenColumn>(0);
            row.AddComponentParameter(1, "SizeLG", 4);
            row.AddComponentParameter(2, "SizeMD", 4);
            row.AddComponentParameter(3, "SizeSM", 8);
            row.AddAttribute(4, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenStack>(0);
                column.AddComponentParameter(1, "Orientation", Orientation.Vertical);
                column.AddComponentParameter(2, "JustifyContent", JustifyContent.Start);
                column.AddComponentParameter(3, "Wrap", FlexWrap.NoWrap);
                column.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenCard>(0);
                    stack.AddComponentParameter(1, "Class", "rz-shadow-0 rz-border-radius-0 rz-text-align-center bg-dark");
                    stack.AddComponentParameter(2, "Style", "height:100%;");
                    stack.AddAttribute(3, "ChildContent", (RenderFragment)BuildHeader);
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenCard>(4);
                    stack.AddComponentParameter(5, "Class", "rz-shadow-0 rz-border-radius-0 bg-primary");
                    stack.AddAttribute(6, "ChildContent", content);
                    stack.CloseComponent();
                }));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private static void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenImage>(0);
        builder.AddComponentParameter(1, "src", "images/TORRALIX Bridge Symbol.svg");
        builder.CloseComponent();

        AddText(builder, 2, TextStyle.H4, "text-light", "Bridge Service");
    }

    /// <summary>
    /// The form is not handled inside the component: it is submitted as a plain HTTP POST to
    /// /LoginInternal. Registration and password reset links are turned off.
    /// </summary>
    private static void BuildLoginForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTemplateForm<string>>(0);
        builder.AddComponentParameter(1, "Data", "SimpleLogin");
        builder.AddComponentParameter(2, "Action", "/LoginInternal");
        builder.AddComponentParameter(3, "class", "text-dark");
        builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            form.OpenComponent<RadzenLogin>(0);
            form.AddComponentParameter(1, "AllowRegister", false);
            form.AddComponentParameter(2, "AllowResetPassword", false);
            form.CloseComponent();
        }));
        builder.AddComponentParameter(5, "Method", "post");
        builder.CloseComponent();
    }

    private void BuildAdminPasswordForm(RenderTreeBuilder builder)
    {
        // Each BuildRow call uses four sequence slots starting at its argument, so rows placed 10
        // apart (0, 10, 20, 30, 40) never overlap.
        BuildRow(builder, 0, row => AddText(row, 0, TextStyle.Body2, "text-dark", "Set the admin password to complete installation."));

        BuildRow(builder, 10, row => AddPassword(row, "Enter password", CreatePassword,
            value => CreatePassword = value, () => CreatePassword));

        BuildRow(builder, 20, row => AddPassword(row, "Confirm password", ConfirmPassword,
            value => ConfirmPassword = value, () => ConfirmPassword));

        // Both passwords start out null, so PasswordsMatch is false on the first render. The
        // mismatch message therefore appears and the button is disabled until the two fields
        // agree. The mismatch message takes priority over ErrorText.
        if (Error || !PasswordsMatch)
        {
            BuildRow(builder, 30, row => AddText(row, 0, TextStyle.Body2, "text-danger",
                !PasswordsMatch ? "Passwords do not match." : ErrorText));
        }

        BuildRow(builder, 40, row =>
        {
            row.OpenComponent<RadzenButton>(0);
            row.AddComponentParameter(1, "ButtonType", ButtonType.Submit);
            row.AddComponentParameter(2, "Size", ButtonSize.Large);
            row.AddComponentParameter(3, "Text", "Submit");
            row.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SetAdminPasswordAsync));
            // Because the button is disabled whenever the passwords differ, SetAdminPasswordAsync
            // can only run once ConfirmPassword equals CreatePassword.
            row.AddComponentParameter(5, "Disabled", !PasswordsMatch);
            row.AddComponentParameter(6, "class", "bg-secondary");
            row.CloseComponent();
        });
    }

    private static void BuildRow(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<RadzenRow>(sequence);
        builder.AddComponentParameter(sequence + 1, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(sequence + 2, "class", "m-3");
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// The tag is always H3; only TextStyle changes how the text looks.
    /// </summary>
    private static void AddText(RenderTreeBuilder builder, int sequence, TextStyle style, string cssClass, string text)
    {
        builder.OpenComponent<RadzenText>(sequence);
        builder.AddComponentParameter(sequence + 1, "TextStyle", style);
        builder.AddComponentParameter(sequence + 2, "TagName", TagName.H3);
        builder.AddComponentParameter(sequence + 3, "class", cssClass);
        builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wires two-way binding through the value, the setter and the expression.
    /// </summary>
    private void AddPassword(RenderTreeBuilder builder, string placeholder, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenComponent<RadzenPassword>(0);
        // The oninput handler updates the property on every keystroke, so PasswordsMatch and the
        // button state follow typing. It also clears Error so a stale failure message disappears.
        // A null input value is stored as null.
        builder.AddComponentParameter(1, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args =>
        {
            setValue(args.Value?.ToString());
            Error = false;
        }));
        builder.AddComponentParameter(2, "Placeholder", placeholder);
        builder.AddComponentParameter(3, "AutoComplete", "false");
        builder.AddComponentParameter(4, "Style", "width: 100%;");
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
    }

    public bool Error { get; private set; }
    public string ErrorText { get; private set; }
    public bool HasAdminAccount { get; private set; }
    public string CreatePassword { get; private set; }
    public string ConfirmPassword { get; private set; }

    /// <summary>
    /// Ordinal comparison that is false when CreatePassword is null. For example, "abc" and "abc"
    /// give true, null and null give false, and two empty strings give true.
    /// </summary>
    public bool PasswordsMatch => CreatePassword?.Equals(ConfirmPassword) ?? false;

    protected override async Task OnInitializedAsync()
    {
        var user = await UserManager.FindByNameAsync(username);
        HasAdminAccount = user != null;
    }

    /// <summary>
    /// Runs three dependent steps. On the first failing step it shows only the first error's
    /// description and undoes the earlier steps, so no half-configured admin is left behind.
    /// </summary>
    public async Task SetAdminPasswordAsync()
    {
        var user = new User(username);
        // ConfirmPassword is used here, and the disabled button guarantees it equals
        // CreatePassword.
        var result = await UserManager.CreateAsync(user, ConfirmPassword);
        var error = result.Errors.FirstOrDefault();

        if (error != null)
        {
            Error = true;
            ErrorText = error.Description;
            return;
        }

        var role = new Role(Roles.ADMIN_ROLE, true);
        result = await RoleManager.CreateAsync(role);
        error = result.Errors.FirstOrDefault();

        if (error != null)
        {
            // The user already exists at this point, so it is removed to keep a retry possible: a
            // leftover user would make the next CreateAsync fail and the page would keep showing
            // this form.
            await UserManager.DeleteAsync(user);
            Error = true;
            ErrorText = error.Description;
            return;
        }

        result = await UserManager.AddToRoleAsync(user, Roles.ADMIN_ROLE);
        error = result.Errors.FirstOrDefault();

        if (error != null)
        {
            // Both the user and the newly created role are rolled back before reporting the
            // failure.
            await UserManager.DeleteAsync(user);
            await RoleManager.DeleteAsync(role);
            Error = true;
            ErrorText = error.Description;
            return;
        }

        // The user is queried again rather than HasAdminAccount being set to true directly, so the
        // panel switches only if the user is actually found. StateHasChanged then re-renders with
        // the login form.
        user = await UserManager.FindByNameAsync(username);
        HasAdminAccount = user != null;

        StateHasChanged();
    }

    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private RoleManager<Role> RoleManager { get; set; }
    [Inject] private UserManager<User> UserManager { get; set; }

    /// <summary>
    /// The same name is used both for the existence check and for creating the account.
    /// </summary>
    private const string username = "admin";
}
