/*
 * Renders the /keys page, which lists the API keys held by the injected token service and lets the
 * user create or delete them. The table is rebuilt from TokenService.Tokens on every render. Each
 * row shows the memo, the ID, a masked key and the UTC expiry, plus a delete button that removes
 * that row's token and re-renders. The add button opens a Radzen dialog whose content depends on
 * the Token field. While Token is null, the dialog shows memo and expiration inputs bound to Memo
 * and ExpirationDate. Pressing Create generates a token, stores it in Token and refreshes the
 * dialog so it shows the full key with a copy button. When the dialog closes, Token and Memo are
 * cleared so the next dialog opens with the form again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Web.TORRALIX.Common.Data;
using Web.TORRALIX.Common.Services;
using Microsoft.JSInterop;
using Application.TORRALIX.Bridge.Service;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System;

namespace Application.TORRALIX.Bridge.Service.Pages;

[Route("/keys")]
                                /// <summary>
                                /// Represents a component that provides functionality for managing API keys within a web application. Enables
                                /// creation, listing, and removal of API keys.
                                /// </summary>
                                public class Keys : ComponentBase
                                {
                                    /// <summary>
                                    /// Source of the key list, and the only place keys are
                                    /// generated or removed; the page keeps no copy of the
                                    /// collection.
                                    /// </summary>
                                    [Inject] private ITokenValidationService TokenService { get; set; }
                                    [Inject] private NavigationManager NavigationManager { get; set; }
                                    [Inject] private DialogService DialogService { get; set; }
                                    [Inject] private IJSRuntime JSRuntime { get; set; }

                                    /// <summary>
                                    /// Key created in the open dialog. Null means the dialog
                                    /// renders its input form; non-null switches the dialog to
                                    /// showing the key. NewApiKeyDialogAsync resets it to null
                                    /// after the dialog closes.
                                    /// </summary>
                                    public IToken Token { get; set; }

                                    /// <summary>
                                    /// Two-way bound to the dialog's memo text box. A null value is
                                    /// replaced by "UNNAMED" when the key is generated.
                                    /// </summary>
                                    public string Memo { get; set; }

                                    /// <summary>
                                    /// Two-way bound to the dialog's date picker. It is set to 90
                                    /// days ahead each time the dialog opens and is passed as-is,
                                    /// possibly null, to GenerateToken.
                                    /// </summary>
                                    public DateTime? ExpirationDate { get; set; }

                                    /// <summary>
                                    /// Builds the page by hand with fixed sequence numbers so the
                                    /// renderer can diff frames between renders. The rows inside
                                    /// the loop reuse the same numbers, which is how Blazor expects
                                    /// repeated content to be emitted.
                                    /// </summary>
                                    protected override void BuildRenderTree(RenderTreeBuilder builder)
                                    {
                                        builder.OpenComponent<PageTitle>(0);
                                        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "API Keys")));
                                        builder.CloseComponent();

                                        builder.OpenElement(3, "div");
                                        builder.AddAttribute(4, "class", "content-page");
                                        builder.OpenElement(5, "div");
                                        builder.AddAttribute(6, "class", "content");
                                        builder.OpenElement(7, "div");
                                        builder.AddAttribute(8, "class", "card rounded m-2 mt-5");

                                        // Header with the "new key" button
                                        builder.OpenElement(9, "h3");
                                        builder.AddAttribute(10, "class", "card-header");
                                        builder.AddContent(11, "API Keys");
                                        builder.OpenComponent<RadzenButton>(12);
                                        builder.AddComponentParameter(13, "ButtonType", ButtonType.Submit);
                                        builder.AddComponentParameter(14, "Size", ButtonSize.Medium);
                                        builder.AddComponentParameter(15, "Icon", "add");
                                        builder.AddComponentParameter(16, "class", " bg-secondary");
                                        builder.AddComponentParameter(17, "Style", "float: right;");
                                        // Opens the creation dialog. The Submit button type has no
                                        // form to submit here; only the Click callback acts.
                                        builder.AddComponentParameter(18, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, NewApiKeyDialogAsync));
                                        builder.CloseComponent();
                                        builder.CloseElement();

                                        // Key table
                                        builder.OpenElement(19, "div");
                                        builder.AddAttribute(20, "class", "card-body");
                                        builder.OpenElement(21, "div");
                                        builder.AddAttribute(22, "class", "table-responsive");
                                        builder.OpenElement(23, "table");
                                        builder.AddAttribute(24, "class", "table table-dark table-hover m-3 align-middle table-responsive");
                                        builder.AddAttribute(25, "style", "width: 95%;");
                                        builder.AddMarkupContent(26, "<thead><tr><th></th><th>Memo</th><th>ID</th><th>Key</th><th>Expiration</th></tr></thead>");
                                        builder.OpenElement(27, "tbody");
                                        // Enumerates the service's tokens live on every render. A
                                        // deletion or a new key therefore appears only after
                                        // something triggers a re-render.
                                        foreach (IToken apiKey in TokenService.Tokens)
                                        {
                                            builder.OpenElement(28, "tr");

                                            builder.OpenElement(29, "td");
                                            builder.OpenComponent<RadzenButton>(30);
                                            builder.AddComponentParameter(31, "ButtonType", ButtonType.Submit);
                                            builder.AddComponentParameter(32, "Size", ButtonSize.Medium);
                                            builder.AddComponentParameter(33, "Icon", "delete");
                                            builder.AddComponentParameter(34, "class", "bg-danger");
                                            // The lambda captures this iteration's apiKey, because
                                            // a C# foreach variable is fresh per iteration. Each
                                            // delete button therefore removes its own row's token,
                                            // not the last one.
                                            builder.AddComponentParameter(35, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteApiKey(apiKey)));
                                            builder.CloseComponent();
                                            builder.CloseElement();

                                            builder.OpenElement(36, "td");
                                            builder.AddContent(37, apiKey.Memo);
                                            builder.CloseElement();

                                            builder.OpenElement(38, "td");
                                            builder.AddContent(39, apiKey.Id);
                                            builder.CloseElement();

                                            builder.OpenElement(40, "td");
                                            // The table never shows the real key: every row shows
                                            // the same fixed masked text. The full key is visible
                                            // only once, in the creation dialog.
                                            builder.AddContent(41, "TORRALIX-***************************");
                                            builder.CloseElement();

                                            builder.OpenElement(42, "td");
                                            // Converts the stored expiry to UTC before formatting.
                                            // A local-time value is shifted by the server's
                                            // offset, while a value already marked UTC is
                                            // unchanged. The text "UTC" in the pattern is not a
                                            // format specifier and prints literally.
                                            builder.AddContent(43, apiKey.ExpirationDate.ToUniversalTime().ToString("yyyy.MM.dd HH.mm.ss UTC"));
                                            builder.CloseElement();

                                            builder.CloseElement();
                                        }
                                        // Closes, in order, the tbody, the table, the
                                        // table-responsive div, the card-body div, the card div,
                                        // the content div and the content-page div. These are the
                                        // seven elements still open after the header h3 was
                                        // closed.
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.CloseElement();
                                    }

                                    protected override void OnInitialized()
                                    {
                                        base.OnInitialized();
                                        // When the program is not in HTTPS mode, the page is never
                                        // used. A forced full reload to the root replaces it
                                        // instead of rendering the key list.
                                        if (!Program._HTTPS)
                                        {
                                            NavigationManager.NavigateTo("/", forceLoad: true);
                                        }
                                    }

                                    /// <summary>
                                    /// Deletes the specified API key and signals that the component's state has changed.
                                    /// </summary>
                                    /// <remarks>This method does not provide confirmation if the key was found or deleted.</remarks>
                                    /// <param name="token">The key to delete.</param>
                                    public void DeleteApiKey(IToken token)
                                    {
                                        // The result of TryRemoveToken is ignored, so a token that
                                        // is already gone just leads to a re-render of the
                                        // unchanged list.
                                        TokenService.TryRemoveToken(token);
                                        // Required because the table is built from the service's
                                        // collection, which the component does not observe.
                                        StateHasChanged();
                                    }

                                    /// <summary>
                                    /// Generates a new API key and adds it to the collection of API keys.
                                    /// </summary>
                                    /// <param name="ds">The dialog service showing the new key.</param>
                                    private void GenerateApiKey(DialogService ds)
                                    {
                                        // Stores the new token in Token, which flips the dialog
                                        // from the input form to the key view. The third argument,
                                        // 64, is passed through unchanged to the service.
                                        Token = TokenService.GenerateToken(Memo ?? "UNNAMED", ExpirationDate, 64);
                                        // The dialog's content is a separate render fragment, so
                                        // re-rendering the page would not update it. Refresh makes
                                        // the dialog re-run RenderNewApiKeyDialog and read the new
                                        // Token.
                                        ds.Refresh();
                                    }

                                    private async Task CopyToClipboard(string textToCopy)
                                    {
                                        // Calls the browser's Clipboard API through JS interop.
                                        // The call only succeeds where the browser allows
                                        // clipboard writes.
                                        await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", textToCopy);
                                    }

                                    private async Task NewApiKeyDialogAsync()
                                    {
                                        // Uses local time, so the default expiry is 90 days from
                                        // now in the server's clock. The table later shows it
                                        // converted to UTC.
                                        ExpirationDate = DateTime.Now.AddDays(90);

                                        // Radzen passes its DialogService into the factory. That
                                        // instance is forwarded so the Create button can refresh
                                        // this dialog. The await completes only when the dialog is
                                        // closed.
                                        await DialogService.OpenAsync("New API Key",
                                            ds => dialog => RenderNewApiKeyDialog(dialog, ds));

                                        // Resetting here, after the dialog closes, is what makes
                                        // the next dialog start with an empty form instead of
                                        // showing the previous key.
                                        Token = null;
                                        Memo = null;
                                    }

                                    private void RenderNewApiKeyDialog(RenderTreeBuilder builder, DialogService ds)
                                    {
                                        builder.OpenComponent<RadzenStack>(50);
                                        builder.AddComponentParameter(51, "Gap", "1.5rem");
                                        builder.AddComponentParameter(52, "JustifyContent", JustifyContent.SpaceBetween);
                                        builder.AddComponentParameter(53, "AlignItems", AlignItems.Start);
                                        // This whole fragment is re-evaluated on each dialog
                                        // refresh. It renders one of two layouts depending on
                                        // whether a key has been generated yet.
                                        builder.AddAttribute(54, "ChildContent", (RenderFragment)(content =>
                                        {
                                            // Form mode, which shows memo and expiration inputs
                                            // and the Create button. The early return below keeps
                                            // the key view from also rendering.
                                            if (Token == null)
                                            {
                                                // Memo
                                                content.OpenElement(55, "div");
                                                content.AddAttribute(56, "class", "hstack gap-3");
                                                content.OpenComponent<RadzenText>(57);
                                                content.AddComponentParameter(58, "TextStyle", TextStyle.Body1);
                                                content.AddComponentParameter(59, "TagName", TagName.P);
                                                content.AddComponentParameter(60, "Style", "vertical-align: middle; margin-bottom: 0px;");
                                                content.AddAttribute(61, "ChildContent", (RenderFragment)(text => text.AddContent(62, "Memo:")));
                                                content.CloseComponent();
                                                content.OpenComponent<RadzenTextBox>(63);
                                                content.AddComponentParameter(64, "Placeholder", "Memo");
                                                content.AddComponentParameter(65, "AutoComplete", "false");
                                                content.AddComponentParameter(66, "Style", "width:100%;");
                                                content.AddComponentParameter(67, "Value", Memo);
                                                // Value, ValueChanged and ValueExpression together
                                                // form the triple that @bind would generate. Typing
                                                // updates Memo, and the expression identifies the
                                                // bound field for the component.
                                                content.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Memo = value));
                                                content.AddComponentParameter(69, "ValueExpression", (Expression<Func<string>>)(() => Memo));
                                                content.CloseComponent();
                                                content.CloseElement();

                                                // Expiration
                                                content.OpenElement(70, "div");
                                                content.AddAttribute(71, "class", "hstack gap-3");
                                                content.OpenComponent<RadzenText>(72);
                                                content.AddComponentParameter(73, "TextStyle", TextStyle.Body1);
                                                content.AddComponentParameter(74, "TagName", TagName.P);
                                                content.AddComponentParameter(75, "Style", "vertical-align: middle; margin-bottom: 0px;");
                                                content.AddAttribute(76, "ChildContent", (RenderFragment)(text => text.AddContent(77, "Expiration:")));
                                                content.CloseComponent();
                                                content.OpenComponent<RadzenDatePicker<DateTime?>>(78);
                                                content.AddComponentParameter(79, "ShowTime", true);
                                                content.AddComponentParameter(80, "Style", "width:100%;");
                                                content.AddComponentParameter(81, "Value", ExpirationDate);
                                                // Clearing the picker sets ExpirationDate to null,
                                                // which GenerateApiKey then hands to the service
                                                // unchanged.
                                                content.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => ExpirationDate = value));
                                                content.AddComponentParameter(83, "ValueExpression", (Expression<Func<DateTime?>>)(() => ExpirationDate));
                                                content.CloseComponent();
                                                content.CloseElement();

                                                content.OpenComponent<RadzenButton>(84);
                                                content.AddComponentParameter(85, "Text", "Create");
                                                // Generating does not close the dialog. The dialog
                                                // stays open so the user can copy the key before
                                                // closing it.
                                                content.AddComponentParameter(86, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => GenerateApiKey(ds)));
                                                content.AddComponentParameter(87, "class", "bg-secondary");
                                                content.AddComponentParameter(88, "Style", "width:100%;");
                                                content.CloseComponent();
                                                // Stops the fragment here so the key view below,
                                                // which dereferences Token, is never rendered while
                                                // Token is null.
                                                return;
                                            }

                                            // KEY
                                            content.OpenElement(89, "div");
                                            content.AddAttribute(90, "class", "hstack gap-3");
                                            content.OpenComponent<RadzenButton>(91);
                                            content.AddComponentParameter(92, "ButtonType", ButtonType.Submit);
                                            content.AddComponentParameter(93, "Size", ButtonSize.Large);
                                            content.AddComponentParameter(94, "Icon", "content_paste");
                                            content.AddComponentParameter(95, "class", "bg-secondary");
                                            // Token is read when the button is clicked, not when
                                            // it is rendered. That still works because Token stays
                                            // set until the dialog closes.
                                            content.AddComponentParameter(96, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyToClipboard(Token.Key)));
                                            content.CloseComponent();
                                            content.OpenElement(97, "p");
                                            content.AddAttribute(98, "class", "badge text-light text-wrap text-break");
                                            // The only place the full key is shown. Once the
                                            // dialog closes and Token is cleared, the page offers
                                            // no way to display it again.
                                            content.AddContent(99, Token.Key);
                                            content.CloseElement();
                                            content.CloseElement();

                                            content.OpenElement(100, "div");
                                            content.AddAttribute(101, "class", "alert alert-secondary d-flex align-items-center alert-dismissible fade show");
                                            content.AddAttribute(102, "role", "alert");
                                            content.OpenElement(103, "div");
                                            content.AddAttribute(104, "class", "hstack gap-3");
                                            content.OpenComponent<RadzenIcon>(105);
                                            content.AddComponentParameter(106, "Icon", "warning");
                                            content.CloseComponent();
                                            content.OpenElement(107, "p");
                                            content.AddAttribute(108, "style", "margin-bottom:0px;");
                                            content.AddContent(109, "Copy your API key Now, ");
                                            content.AddMarkupContent(110, "\r\n                    ");
                                            content.AddContent(111, "You will not be able to access it again.");
                                            content.CloseElement();
                                            content.CloseElement();
                                            content.CloseElement();
                                        }));
                                        builder.CloseComponent();
                                    }
}
