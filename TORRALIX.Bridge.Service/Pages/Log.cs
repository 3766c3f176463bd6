/*
 * Renders the /log page, a console that shows warning, error and critical entries arriving in the
 * injected LoggingViewModel's LogEntries collection. OnParametersSet subscribes a handler to that
 * collection's CollectionChanged event. The handler appends matching new entries to the private
 * m_messages list and schedules a re-render, and Dispose detaches the same handler. Rendering
 * shows only the last 100 collected entries, styled by level. After every render except the first,
 * a JavaScript call scrolls the console to the bottom. The clear button empties only the page's
 * own list, leaving the view model's entries untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Logging;
using Application.TORRALIX.Bridge.Service.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using ComponentBase = Microsoft.AspNetCore.Components.ComponentBase;

namespace Application.TORRALIX.Bridge.Service.Pages;

[Route("/log")]
public class Log : ComponentBase, IDisposable
{
                        /// <summary>
                        /// Entries collected since this component subscribed, in arrival order.
                        /// Entries already in the view model before subscription are never added
                        /// here.
                        /// </summary>
                        private readonly List<LogEntry> m_messages = new List<LogEntry>();

                        /// <summary>
                        /// Kept so the exact delegate instance can be unsubscribed later. A new
                        /// lambda with the same body would not match and would fail to detach.
                        /// </summary>
                        private NotifyCollectionChangedEventHandler m_logEntriesChanged;

                        [Inject]
                        private LoggingViewModel ViewModel { get; set; }

                        [Inject]
                        private IJSRuntime JSRuntime { get; set; }

                        protected override void BuildRenderTree(RenderTreeBuilder builder)
                        {
                            builder.OpenElement(0, "div");
                            builder.AddAttribute(1, "class", "content-page");
                            builder.OpenElement(2, "div");
                            builder.AddAttribute(3, "class", "content");
                            builder.OpenComponent<RadzenStack>(4);
                            builder.AddComponentParameter(5, "Orientation", Orientation.Vertical);
                            builder.AddComponentParameter(6, "Gap", "0.5rem");
                            builder.AddComponentParameter(7, "Class", "rz-p-4 rz-border-radius-1");
                            builder.AddAttribute(8, "ChildContent", (RenderFragment)(stack =>
                            {
                                // Header with the clear button
                                stack.OpenComponent<RadzenStack>(9);
                                stack.AddComponentParameter(10, "Orientation", Orientation.Horizontal);
                                stack.AddComponentParameter(11, "AlignItems", AlignItems.Center);
                                stack.AddComponentParameter(12, "JustifyContent", JustifyContent.SpaceBetween);
                                stack.AddAttribute(13, "ChildContent", (RenderFragment)(header =>
                                {
                                    header.OpenComponent<RadzenText>(14);
                                    header.AddComponentParameter(15, "TextStyle", TextStyle.Subtitle1);
                                    header.AddComponentParameter(16, "Class", "rz-m-0");
                                    header.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, "Console log")));
                                    header.CloseComponent();
                                    header.OpenComponent<RadzenButton>(19);
                                    header.AddComponentParameter(20, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearClick));
                                    header.AddComponentParameter(21, "Text", "Clear console");
                                    header.AddComponentParameter(22, "ButtonStyle", ButtonStyle.Light);
                                    header.AddComponentParameter(23, "Variant", Variant.Flat);
                                    header.AddComponentParameter(24, "Size", ButtonSize.Small);
                                    header.CloseComponent();
                                }));
                                stack.CloseComponent();

                                // Console
                                stack.OpenComponent<RadzenStack>(25);
                                stack.AddComponentParameter(26, "Orientation", Orientation.Vertical);
                                stack.AddComponentParameter(27, "Gap", "0");
                                stack.AddComponentParameter(28, "ID", "event-console");
                                stack.AddComponentParameter(29, "Class", "rz-pt-1");
                                stack.AddComponentParameter(30, "Style", "min-height: 50em; max-height: 50em; overflow: auto;");
                                // The console content is a method group fragment, so it reads
                                // m_messages at render time and reflects whatever the handler has
                                // appended.
                                stack.AddAttribute(31, "ChildContent", (RenderFragment)RenderMessages);
                                stack.CloseComponent();
                            }));
                            builder.CloseComponent();
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        private void RenderMessages(RenderTreeBuilder builder)
                        {
                            // Only the newest 100 entries are rendered. For example, with 250
                            // collected entries, items 151 to 250 appear, oldest first.
                            foreach (LogEntry message in m_messages.TakeLast(100))
                            {
                                // Default style for any level the switch does not list. Warning
                                // maps to the warning style, while Error and Critical both map to
                                // danger.
                                AlertStyle alertStyle = AlertStyle.Info;
                                switch (message.LogLevel)
                                {
                                    case LogLevel.Warning:
                                        alertStyle = AlertStyle.Warning;
                                        break;
                                    case LogLevel.Error:
                                        alertStyle = AlertStyle.Danger;
                                        break;
                                    case LogLevel.Critical:
                                        alertStyle = AlertStyle.Danger;
                                        break;
                                }

                                builder.OpenComponent<RadzenAlert>(32);
                                builder.AddComponentParameter(33, "ShowIcon", false);
                                builder.AddComponentParameter(34, "Variant", Variant.Flat);
                                builder.AddComponentParameter(35, "AlertStyle", alertStyle);
                                builder.AddComponentParameter(36, "Size", AlertSize.ExtraSmall);
                                builder.AddComponentParameter(37, "Shade", Shade.Darker);
                                builder.AddComponentParameter(38, "AllowClose", false);
                                builder.AddComponentParameter(39, "Style", "font-size: 0.75rem");
                                builder.AddAttribute(40, "ChildContent", (RenderFragment)(alert =>
                                {
                                    alert.OpenElement(41, "span");
                                    alert.AddAttribute(42, "Style", "opacity: 0.6;");
                                    alert.AddContent(43, message.Timestamp);
                                    alert.CloseElement();
                                    alert.AddContent(44, " ");
                                    alert.AddContent(45, message.ToString());
                                }));
                                builder.CloseComponent();
                            }
                        }

                        protected override async Task OnAfterRenderAsync(bool firstRender)
                        {
                            // Skipped on the first render so the script does not run before the
                            // console element exists. Later renders jump the scroll position to
                            // the bottom so the newest entry is visible.
                            if (!firstRender)
                            {
                                await JSRuntime.InvokeVoidAsync("eval", "document.getElementById('event-console').scrollTop = document.getElementById('event-console').scrollHeight");
                            }
                        }

                        protected override void OnParametersSet()
                        {
                            // Detaches the previous handler before a new one is created. Otherwise
                            // each call to OnParametersSet would add another subscription and
                            // every entry would be appended several times. On the first call, the
                            // field is null and the removal has no effect.
                            ViewModel.LogEntries.CollectionChanged -= m_logEntriesChanged;
                            m_logEntriesChanged = (s, e) =>
                            {
                                if (e.NewItems != null)
                                {
                                    // Filters to Warning, Error and Critical, so lower levels such
                                    // as Information and Debug are never shown. A batch with no
                                    // matching items still triggers the re-render below.
                                    foreach (LogEntry message in e.NewItems.Cast<LogEntry>().Where(x =>
                                        x.LogLevel == LogLevel.Error || x.LogLevel == LogLevel.Warning ||
                                        x.LogLevel == LogLevel.Critical))
                                    {
                                        m_messages.Add(message);
                                    }

                                    // Marshals the re-render onto the component's dispatcher,
                                    // because the collection event is raised by whoever added the
                                    // entry rather than by the renderer.
                                    InvokeAsync(StateHasChanged);
                                }
                            };
                            ViewModel.LogEntries.CollectionChanged += m_logEntriesChanged;

                            base.OnParametersSet();
                        }

                        public void Dispose()
                        {
                            // Uses the stored delegate, so it removes exactly the handler added in
                            // OnParametersSet. Without this, the view model would keep calling
                            // into a discarded component.
                            ViewModel.LogEntries.CollectionChanged -= m_logEntriesChanged;
                        }

                        private void OnClearClick()
                        {
                            Clear();
                        }

                        public void Clear()
                        {
                            // Only the page's copy is cleared. New entries arriving afterwards are
                            // still collected and shown.
                            m_messages.Clear();
                            InvokeAsync(StateHasChanged);
                        }
}
