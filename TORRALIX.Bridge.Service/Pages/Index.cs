/*
 * Renders the root page as one Bootstrap card per entry in Descriptions, showing the entry's name
 * and description followed by a row of pill tabs and their panes. Which tabs appear depends on the
 * entry: a GET tab when GetPath is set, a POST tab when PostPath is set, and Properties and JSON
 * Example tabs when ParameterDescriptions has items. A running counter is appended to tab and pane
 * ids so that tabs in different cards stay apart, and Bootstrap's data attributes pair each button
 * with its pane on the client. Each card's id is the entry name, and the webhook documentation
 * link refers to the sidebar link id that MainLayout builds the same way.
 */
using Application.TORRALIX.Bridge.Service.Api;
using Microsoft.AspNetCore.Components;

namespace Application.TORRALIX.Bridge.Service.Pages;

/// <summary>
/// Index page default (API)
/// </summary>
[Route("/")]
public class Index : BaseInteractionPage
{
	/// <summary>
	/// The render tree is built by hand, and each sequence number is a fixed constant for its call
	/// site, as Blazor's diffing expects, so the same numbers repeat on every loop pass instead of
	/// growing per card.
	/// </summary>
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "content-page bg-transparent m-4");
		// Zero-based position of the current card, appended to every tab and pane id; the third
		// card, for example, gets the button pills-get-tab-2 paired with the pane pills-get-2.
		int index = 0;
		foreach (ApiCallDescription item in Descriptions)
		{
			__builder.OpenElement(2, "div");
			__builder.AddAttribute(3, "class", "card rounded m-2");
			// The card id is the raw entry name, the same value MainLayout passes to the scroll_to
			// script when an API link in the sidebar is clicked.
			__builder.AddAttribute(4, "id", item.Name);
			__builder.OpenElement(5, "h3");
			__builder.AddAttribute(6, "class", "card-header");
			__builder.AddContent(7, item.Name);
			__builder.CloseElement();
			__builder.AddMarkupContent(8, "\r\n\t\t\t\t");
			__builder.OpenElement(9, "div");
			__builder.AddAttribute(10, "class", "card-body");
			__builder.OpenElement(11, "h6");
			__builder.AddAttribute(12, "class", "card-subtitle mb-2 text-body-secondary");
			__builder.AddContent(13, item.Description);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(14, "\r\n\t\t\t\t");
			__builder.OpenElement(15, "div");
			__builder.AddAttribute(16, "class", "card-body");
			__builder.OpenElement(17, "ul");
			__builder.AddAttribute(18, "class", "nav nav-pills");
			__builder.AddAttribute(19, "id", "pills-tab");
			__builder.AddAttribute(20, "role", "tablist");
			// When the GET tab is rendered, it is the one marked active on first render.
			if (!string.IsNullOrEmpty(item.GetPath))
			{
				__builder.OpenElement(21, "li");
				__builder.AddAttribute(22, "class", "nav-item");
				__builder.AddAttribute(23, "role", "presentation");
				__builder.OpenElement(24, "button");
				__builder.AddAttribute(25, "class", "nav-link active");
				__builder.AddAttribute(26, "id", "pills-get-tab-" + index);
				__builder.AddAttribute(27, "data-bs-toggle", "pill");
				__builder.AddAttribute(28, "data-bs-target", "#pills-get-" + index);
				__builder.AddAttribute(29, "type", "button");
				__builder.AddAttribute(30, "role", "tab");
				__builder.AddAttribute(31, "aria-controls", "pills-get-" + index);
				__builder.AddAttribute(32, "aria-selected", "true");
				__builder.AddContent(33, "GET URL");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			if (!string.IsNullOrWhiteSpace(item.PostPath))
			{
				// The POST tab starts active only when the card has no GET tab, so a card without
				// a GET URL opens on its POST tab instead.
				string postTabActive = string.IsNullOrEmpty(item.GetPath) ? "active" : "";
				__builder.OpenElement(34, "li");
				__builder.AddAttribute(35, "class", "nav-item");
				__builder.AddAttribute(36, "role", "presentation");
				__builder.OpenElement(37, "button");
				__builder.AddAttribute(38, "class", "nav-link " + postTabActive);
				__builder.AddAttribute(39, "id", "pills-post-tab-" + index);
				__builder.AddAttribute(40, "data-bs-toggle", "pill");
				__builder.AddAttribute(41, "data-bs-target", "#pills-post-" + index);
				__builder.AddAttribute(42, "type", "button");
				__builder.AddAttribute(43, "role", "tab");
				__builder.AddAttribute(44, "aria-controls", "pills-post-" + index);
				__builder.AddAttribute(45, "aria-selected", "false");
				__builder.AddContent(46, "POST URL");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			// The Properties and JSON Example tabs share one condition: both need at least one
			// parameter description.
			if (item.ParameterDescriptions.Any())
			{
				__builder.OpenElement(47, "li");
				__builder.AddAttribute(48, "class", "nav-item");
				__builder.AddAttribute(49, "role", "presentation");
				__builder.OpenElement(50, "button");
				__builder.AddAttribute(51, "class", "nav-link");
				__builder.AddAttribute(52, "id", "pills-prop-tab-" + index);
				__builder.AddAttribute(53, "data-bs-toggle", "pill");
				__builder.AddAttribute(54, "data-bs-target", "#pills-prop-" + index);
				__builder.AddAttribute(55, "type", "button");
				__builder.AddAttribute(56, "role", "tab");
				__builder.AddAttribute(57, "aria-controls", "pills-prop-" + index);
				__builder.AddAttribute(58, "aria-selected", "false");
				__builder.AddContent(59, "Properties");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			if (item.ParameterDescriptions.Any())
			{
				__builder.OpenElement(60, "li");
				__builder.AddAttribute(61, "class", "nav-item");
				__builder.AddAttribute(62, "role", "presentation");
				__builder.OpenElement(63, "button");
				__builder.AddAttribute(64, "class", "nav-link");
				__builder.AddAttribute(65, "id", "pills-json-tab-" + index);
				__builder.AddAttribute(66, "data-bs-toggle", "pill");
				__builder.AddAttribute(67, "data-bs-target", "#pills-json-" + index);
				__builder.AddAttribute(68, "type", "button");
				__builder.AddAttribute(69, "role", "tab");
				__builder.AddAttribute(70, "aria-controls", "pills-json-" + index);
				__builder.AddAttribute(71, "aria-selected", "false");
				__builder.AddContent(72, "JSON Example");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			// Closes the tab list. Each pane below must carry the id named by its button's
			// data-bs-target, e.g. pills-prop-2 for #pills-prop-2, or Bootstrap cannot switch to
			// it.
			__builder.CloseElement();
			__builder.AddMarkupContent(73, "\r\n\t\t\t\t\t");
			__builder.OpenElement(74, "div");
			__builder.AddAttribute(75, "class", "tab-content bg-dark border rounded mt-2");
			__builder.AddAttribute(76, "id", "pills-tabContent");
			if (!string.IsNullOrEmpty(item.GetPath))
			{
				__builder.OpenElement(77, "div");
				// show active makes the GET pane visible on first render, matching the active GET
				// tab.
				__builder.AddAttribute(78, "class", "tab-pane fade show active ms-2");
				__builder.AddAttribute(79, "id", "pills-get-" + index);
				__builder.AddAttribute(80, "role", "tabpanel");
				__builder.AddAttribute(81, "aria-labelledby", "pills-get-tab-" + index);
				__builder.AddAttribute(82, "tabindex", "0");
				__builder.OpenElement(83, "p");
				__builder.AddAttribute(84, "class", "mt-3");
				__builder.OpenElement(85, "a");
				// The example URL is both the link target and its visible text.
				__builder.AddAttribute(86, "href", item.GetExampleUrl);
				__builder.OpenElement(87, "code");
				__builder.AddAttribute(88, "class", "higlighted break-word");
				__builder.AddContent(89, item.GetExampleUrl);
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
			}
			if (!string.IsNullOrEmpty(item.PostPath))
			{
				// Mirrors the tab logic: the POST pane is visible on first render only when the
				// card has no GET URL.
				string postPaneActive = string.IsNullOrEmpty(item.GetPath) ? "show active" : "";
				__builder.OpenElement(90, "div");
				__builder.AddAttribute(91, "class", "tab-pane fade " + postPaneActive + " ms-2");
				__builder.AddAttribute(92, "id", "pills-post-" + index);
				__builder.AddAttribute(93, "role", "tabpanel");
				__builder.AddAttribute(94, "aria-labelledby", "pills-post-tab-" + index);
				__builder.AddAttribute(95, "tabindex", "0");
				__builder.OpenElement(96, "div");
				__builder.AddAttribute(97, "class", "mt-3");
				if (!string.IsNullOrEmpty(item.PostPath))
				{
					__builder.OpenElement(98, "p");
					__builder.OpenElement(99, "code");
					__builder.AddAttribute(100, "class", "higlighted break-word");
					__builder.AddContent(101, item.PostExampleUrl);
					__builder.CloseElement();
					__builder.CloseElement();
				}
				// The webhook hint appears when the entry has parameters or a GET URL; the
				// subscription URL shown is the GET example URL followed by /subscribe and a
				// placeholder callback query.
				if (item.ParameterDescriptions.Any() || !string.IsNullOrEmpty(item.GetPath))
				{
					// Spaces are removed so the value matches the id MainLayout gives this entry's
					// sidebar link. The onclick below is a plain DOM attribute string that calls
					// the page script removeClass, not a Blazor event handler.
					string linkId = item.Name.Replace(" ", string.Empty);
					__builder.OpenElement(102, "p");
					__builder.AddMarkupContent(103, "\r\n\t\t\t\t\t\t\t\t\t\t\tYou can subscribe to changes on this value using a Webhook.\r\n\t\t\t\t\t\t\t\t\t\t\tSupply your callback URL as follows:<br>\r\n\t\t\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(104, "code");
					__builder.AddAttribute(105, "class", "higlighted break-word");
					__builder.AddContent(106, item.GetExampleUrl);
					__builder.AddContent(107, "/subscribe?callback=https://myurl");
					__builder.CloseElement();
					__builder.AddMarkupContent(108, "\r\n\r\n\t\t\t\t\t\t\t\t\t\t\t<br>\r\n\t\t\t\t\t\t\t\t\t\t\t<br>\r\n\t\t\t\t\t\t\t\t\t\t\tFor more information on how to use Bridge Service Webhook change subscriptions see: ");
					__builder.OpenElement(109, "a");
					__builder.AddAttribute(110, "href", "/webhooks");
					__builder.AddAttribute(111, "onclick", "removeClass('" + linkId + "')");
					__builder.AddContent(112, " Webhook Documentation");
					__builder.CloseElement();
					__builder.CloseElement();
				}
				__builder.CloseElement();
				__builder.CloseElement();
			}
			if (item.ParameterDescriptions.Any())
			{
				__builder.OpenElement(113, "div");
				__builder.AddAttribute(114, "class", "tab-pane fade flex-wrap");
				__builder.AddAttribute(115, "id", "pills-prop-" + index);
				__builder.AddAttribute(116, "role", "tabpanel");
				__builder.AddAttribute(117, "aria-labelledby", "pills-prop-tab-" + index);
				__builder.AddAttribute(118, "tabindex", "0");
				__builder.OpenElement(119, "table");
				__builder.AddAttribute(120, "class", "table table-dark table-responsive table-hover m-3");
				__builder.AddAttribute(121, "style", "max-width:90%; max-height:300px;");
				// The table head is static markup; only the body rows depend on the parameter
				// descriptions.
				__builder.AddMarkupContent(122, "<thead><tr><th scope=\"col\">Key</th>\r\n\t\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Type</th>\r\n\t\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Description</th>\r\n\t\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Notes</th></tr></thead>\r\n\t\t\t\t\t\t\t\t\t");
				__builder.OpenElement(123, "tbody");
				foreach (ParameterDescription parameterDescription in item.ParameterDescriptions)
				{
					__builder.OpenElement(124, "tr");
					__builder.OpenElement(125, "td");
					__builder.AddContent(126, parameterDescription.Key);
					__builder.CloseElement();
					__builder.AddMarkupContent(127, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");
					__builder.OpenElement(128, "td");
					// The Type column shows the CLR short name of the reflected property type,
					// e.g. Int32 rather than int.
					__builder.AddContent(129, parameterDescription.PropertyInfo.PropertyType.Name);
					__builder.CloseElement();
					// Optional and required parameters differ only in the prefix written before
					// ParameterDetails in the Description column.
					if (parameterDescription.IsOptional)
					{
						__builder.OpenElement(130, "td");
						__builder.AddContent(131, "(optional) ");
						__builder.AddContent(132, parameterDescription.ParameterDetails);
						__builder.CloseElement();
					}
					else
					{
						__builder.OpenElement(133, "td");
						__builder.AddContent(134, "(required) ");
						__builder.AddContent(135, parameterDescription.ParameterDetails);
						__builder.CloseElement();
					}
					__builder.OpenElement(136, "td");
					__builder.AddContent(137, parameterDescription.UseDescription);
					__builder.CloseElement();
					__builder.CloseElement();
				}
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
			}
			if (item.ParameterDescriptions.Any())
			{
				__builder.OpenElement(138, "div");
				__builder.AddAttribute(139, "class", "tab-pane fade ms-2");
				__builder.AddAttribute(140, "id", "pills-json-" + index);
				__builder.AddAttribute(141, "role", "tabpanel");
				__builder.AddAttribute(142, "aria-labelledby", "pills-json-tab-" + index);
				__builder.AddAttribute(143, "tabindex", "0");
				__builder.OpenElement(144, "p");
				__builder.AddAttribute(145, "class", "mt-3");
				// The JSON example is added as text content, so Blazor escapes it and the page
				// shows the JSON source as written.
				__builder.AddContent(146, item.ExamplePostJson);
				__builder.CloseElement();
				__builder.CloseElement();
			}
			// These three closes end, in order, the tab-content div, the second card-body div and
			// the card.
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			// Incremented only at the end of each pass, so every id built during the pass uses the
			// same card position.
			index++;
		}
		__builder.CloseElement();
	}
}
