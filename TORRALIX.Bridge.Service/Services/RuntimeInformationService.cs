using System.Diagnostics;
using System.Reactive.Linq;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Application.TORRALIX.Common;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Service.Services;

/// <summary>Whether the bridge runs and in which mode, and how long the service has run.</summary>
public sealed class RuntimeInformationService : ReactiveObjectBase
{
    /// <summary>
    /// Started with the object, so Uptime counts from the service's construction.
    /// </summary>
    private readonly Stopwatch m_uptime = Stopwatch.StartNew();

    [Reactive]
    public bool IsRunning { get; private set; }

    /// <summary>The mode of the view model whose bridge runs; <see cref="RuntimeMode.None"/> where none runs.</summary>
    [Reactive]
    public RuntimeMode RuntimeMode { get; private set; }

    /// <summary>Since the service started; reported as changed each second.</summary>
    public TimeSpan Uptime => m_uptime.Elapsed;

    public RuntimeInformationService(HostViewModel host, ConnectionViewModel join, LocalViewModel local)
    {
        BridgeViewModel[] modes = [host, join, local];
        // WhenAnyValue emits each current value on subscribe, so the state is set once at
        // construction and again on every change of any of the three.
        modes.Select(x => x.WhenAnyValue(y => y.IsRunning)).Merge().Subscribe(_ =>
        {
            // Where more than one runs, the first in host, join, local order gives the mode.
            var running = modes.FirstOrDefault(x => x.IsRunning);
            // Set before IsRunning, so a listener to IsRunning already sees the new mode.
            RuntimeMode = running?.Mode ?? RuntimeMode.None;
            IsRunning = running is not null;
        }).AddToDisposables(this);

        // Uptime has no setter to raise its change, so a timer raises it; this runs off the UI
        // thread.
        Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ => this.RaisePropertyChanged(nameof(Uptime))).AddToDisposables(this);
    }
}
