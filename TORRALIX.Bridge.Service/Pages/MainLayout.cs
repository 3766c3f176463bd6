/*
 * Builds the shell around every page: a collapsible sidebar with runtime status, links to service
 * pages and one link per API description, plus a main area that renders the routed Body. A service
 * link navigates to its page. An API link returns to the root page if needed and then asks page
 * script to scroll to the entry. SelectedItem holds the highlighted link and is what LinkClass
 * compares against. On the first parameter set the layout subscribes to the runtime information
 * service's change notifications so it re-renders, and Dispose removes that subscription.
 */
using Application.TORRALIX.Bridge.Service.Api;
using Application.TORRALIX.Bridge.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen.Blazor;
using System.ComponentModel;
using System.Reflection;

namespace Application.TORRALIX.Bridge.Service.Pages;

/// <summary>
/// Main layout for the Blazor UI
/// </summary>
public class MainLayout : BaseInteractionPage, IDisposable
{
	[Inject]
	RuntimeInformationService RuntimeInformationService { get; set; }

	[Inject]
	Common.Services.DiscoveryService DiscoveryService { get; set; }

	[Inject]
	NavigationManager Navigation { get; set; }

	[Inject]
	IJSRuntime JSRuntime { get; set; }

	/// <summary>
	/// Currently visible section defined by API link
	/// </summary>
	public string SelectedItem { get; private set; }

	/// <summary>
	/// Guards OnParametersSet so the change subscription is added only once, since that method runs
	/// again each time parameters are set.
	/// </summary>
	bool m_firstRun = true;

	/// <summary>
	/// Holds the exact delegate that was subscribed, because Dispose must remove that same
	/// instance; a fresh lambda in Dispose would not unsubscribe anything.
	/// </summary>
	PropertyChangedEventHandler m_runtimeInformationChanged;

	/// <summary>
	/// Default Constructor
	/// </summary>
	public MainLayout()
	{
		// Starts with the first API entry highlighted; First throws InvalidOperationException if
		// Descriptions is empty.
		SelectedItem = Descriptions.First().Name;
	}

	protected override void OnParametersSet()
	{
		if (m_firstRun)
		{
			m_firstRun = false;

			// StateHasChanged is routed through InvokeAsync so the re-render runs on the
			// renderer's context whichever thread raises PropertyChanged, refreshing the uptime
			// and status values.
			m_runtimeInformationChanged = async (s, e) => await InvokeAsync(StateHasChanged);
			RuntimeInformationService.PropertyChanged += m_runtimeInformationChanged;
		}

		base.OnParametersSet();
	}

	public void Dispose()
	{
		// Unsubscribes so the service's event no longer references this layout after disposal.
		RuntimeInformationService.PropertyChanged -= m_runtimeInformationChanged;
	}

	private void PageLinkClicked(string path)
	{
		SelectedItem = path;

		var current_uri = Navigation.Uri.Split('/')[3];
		if(current_uri != path)
		{
			Navigation.NavigateTo("/" + path);
		}

	}

	private async void LinkClicked(string selectedItem)
	{
		SelectedItem = selectedItem;

		var current_uri = Navigation.Uri.Split('/')[3];
		// On any page other than the root, the layout first navigates home, and the 128 ms pause
		// gives that navigation time to take effect before the scroll call.
		if (!string.IsNullOrEmpty(current_uri))
		{
			Navigation.NavigateTo("/");
			await Task.Delay(128);
		}
		
		if(!string.IsNullOrEmpty(SelectedItem))
			await JSRuntime.InvokeVoidAsync("scroll_to", SelectedItem);
	}

	private string LinkClass(string item)
	{
		// A sidebar link gets the active class only when its key equals SelectedItem; service
		// links are keyed by path, API links by entry name.
		return "list-group-item border-end-0 d-inline-block text-truncate " + (SelectedItem == item ? "scroll-to-link active" : "scroll-to-link");
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// Radzen's dialog, notification, tooltip and context menu hosts are placed once in the
		// layout so the matching Radzen services have somewhere to render on any page.
		__builder.OpenComponent<RadzenDialog>(0);
		__builder.CloseComponent();
		__builder.AddMarkupContent(1, "\r\n");
		__builder.OpenComponent<RadzenNotification>(2);
		__builder.CloseComponent();
		__builder.AddMarkupContent(3, "\r\n");
		__builder.OpenComponent<RadzenTooltip>(4);
		__builder.CloseComponent();
		__builder.AddMarkupContent(5, "\r\n");
		__builder.OpenComponent<RadzenContextMenu>(6);
		__builder.CloseComponent();
		__builder.AddMarkupContent(7, "\r\n\r\n");

		__builder.OpenElement(8, "div");
		__builder.AddAttribute(9, "class", "container-fluid");
		__builder.OpenElement(10, "div");
		__builder.AddAttribute(11, "class", "row flex-wrap");
		__builder.OpenElement(12, "div");
		__builder.AddAttribute(13, "class", "col-auto px-0 ");
		__builder.OpenElement(14, "div");
		__builder.AddAttribute(15, "id", "sidebar");
		__builder.AddAttribute(16, "class", "collapse collapse-horizontal show border-end");
		__builder.OpenElement(17, "div");
		__builder.AddAttribute(18, "id", "sidebar-nav");
		__builder.AddAttribute(19, "class", "list-group border-0 rounded-0 text-sm-start min-vh-100");
		__builder.AddMarkupContent(20, "<div class=\"list-group-item border-end-0 d-inline-block text-truncate bg-dark text-white text-center\"><img src=\"images/TORRALIX Bridge Symbol.svg\" height=\"20\">\r\n\t\t\t\t\t\t<h4 style=\"display: inline;\">Bridge Service</h4></div>\r\n\t\t\t\t\t");

		// Runtime information
		__builder.OpenElement(21, "div");
		__builder.AddAttribute(22, "class", "list-group-item border-end-0 d-inline-block text-truncate");
		__builder.OpenElement(23, "p");
		__builder.AddMarkupContent(24, "<b>Version:</b> ");
		// The null-conditional lets rendering continue when there is no entry assembly; a null
		// value adds no text.
		__builder.AddContent(25, Assembly.GetEntryAssembly()?.GetName().Version);
		__builder.CloseElement();
		__builder.AddMarkupContent(26, "\r\n\t\t\t\t\t\t");
		__builder.OpenElement(27, "p");
		__builder.AddMarkupContent(28, "<b>Uptime:</b> ");
		// Custom TimeSpan format with escaped colons: 1 day, 2 hours, 3 minutes and 4 seconds
		// prints as 1:02:03:04.
		__builder.AddContent(29, RuntimeInformationService.Uptime.ToString("d\\:hh\\:mm\\:ss"));
		__builder.CloseElement();
		__builder.AddMarkupContent(30, "\r\n\t\t\t\t\t\t");
		__builder.OpenElement(31, "p");
		__builder.AddMarkupContent(32, "<b>Is Running:</b> ");
		__builder.AddContent(33, RuntimeInformationService.IsRunning);
		__builder.CloseElement();
		__builder.AddMarkupContent(34, "\r\n\t\t\t\t\t\t");
		__builder.OpenElement(35, "p");
		__builder.AddMarkupContent(36, "<b>Runtime Mode:</b> ");
		__builder.AddContent(37, RuntimeInformationService.RuntimeMode);
		__builder.CloseElement();
		__builder.AddMarkupContent(38, "\r\n\t\t\t\t\t\t");
		__builder.OpenElement(39, "p");
		__builder.AddMarkupContent(40, "<b>Discovery Server Status:</b> ");
		__builder.AddContent(41, DiscoveryService.ProcessState);
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(42, "\r\n\t\t\t\t\t");

		// Service links
		__builder.AddMarkupContent(43, "<div class=\"list-group-item  d-inline-block text-truncate  bg-dark text-white\" style=\"border-top-width:thin;\" data-bs-parent=\"#sidebar\">Service </div>");
		// The API Keys link is rendered only when Program._HTTPS is true.
		if (Program._HTTPS)
		{
			__builder.OpenElement(44, "a");
			__builder.AddAttribute(45, "class", LinkClass("keys"));
			__builder.AddAttribute(46, "data-bs-parent", "#sidebar");
			__builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PageLinkClicked("keys")));
			__builder.AddMarkupContent(48, "<span>API Keys</span>");
			__builder.CloseElement();
		}
		__builder.OpenElement(49, "a");
		__builder.AddAttribute(50, "id", "webhooks");
		__builder.AddAttribute(51, "class", LinkClass("webhooks"));
		__builder.AddAttribute(52, "data-bs-parent", "#sidebar");
		__builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PageLinkClicked("webhooks")));
		__builder.AddMarkupContent(54, "<span>Webhooks</span>");
		__builder.CloseElement();
		__builder.AddMarkupContent(55, "\r\n\r\n\t\t\t\t\t");
		__builder.OpenElement(56, "a");
		__builder.AddAttribute(57, "class", LinkClass("websockets"));
		__builder.AddAttribute(58, "data-bs-parent", "#sidebar");
		__builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PageLinkClicked("websockets")));
		__builder.AddMarkupContent(60, "<span>WebSockets</span>");
		__builder.CloseElement();
		__builder.AddMarkupContent(61, "\r\n\r\n\t\t\t\t\t");

		// API links
		__builder.AddMarkupContent(62, "<div class=\"list-group-item d-inline-block text-truncate  bg-dark text-white\" style=\"border-top-width:thin;\" data-bs-parent=\"#sidebar\">API </div>");
		foreach (ApiCallDescription apiEndpoint in Descriptions)
		{
			// Spaces are stripped so this id matches the one Index passes to removeClass from its
			// webhook documentation link.
			string linkId = apiEndpoint.Name.Replace(" ", string.Empty);
			__builder.OpenElement(63, "a");
			__builder.AddAttribute(64, "id", linkId);
			__builder.AddAttribute(65, "class", LinkClass(apiEndpoint.Name));
			__builder.AddAttribute(66, "data-bs-parent", "#sidebar");
			// The lambda captures the foreach variable, which C# scopes per iteration, so each
			// link passes its own entry name.
			__builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LinkClicked(apiEndpoint.Name)));
			__builder.OpenElement(68, "span");
			__builder.AddContent(69, apiEndpoint.Name);
			__builder.CloseElement();
			__builder.CloseElement();
		}
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(70, "\r\n\t\t");

		// Page content
		__builder.OpenElement(71, "main");
		__builder.AddAttribute(72, "class", "col ps-md-2 pt-2");
		__builder.AddAttribute(73, "style", "height: 100vh;overflow: auto;");
		// The menu pill toggles the sidebar through Bootstrap's collapse attributes and also calls
		// the page script menuClick.
		__builder.AddMarkupContent(74, "<a id=\"menupill\" data-bs-target=\"#sidebar\" data-bs-toggle=\"collapse\" class=\"border rounded-3 p-1 text-decoration-none bg-secondary\" onclick=\"menuClick()\"><i class=\"bi bi-arrow-bar-left\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-arrow-bar-left\" viewBox=\"0 0 16 16\"><path fill-rule=\"evenodd\" d=\"M12.5 15a.5.5 0 0 1-.5-.5v-13a.5.5 0 0 1 1 0v13a.5.5 0 0 1-.5.5M10 8a.5.5 0 0 1-.5.5H3.707l2.147 2.146a.5.5 0 0 1-.708.708l-3-3a.5.5 0 0 1 0-.708l3-3a.5.5 0 1 1 .708.708L3.707 7.5H9.5a.5.5 0 0 1 .5.5\"></path></svg></i></a>\r\n\t\t\t");
		// Body is the routed page content, for example the Index cards at /.
		__builder.AddContent(75, Body);
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.CloseElement();
	}
}
