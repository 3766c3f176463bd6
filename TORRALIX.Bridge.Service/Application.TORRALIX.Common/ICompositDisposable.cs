using System;
using System.Reactive.Disposables;

namespace Application.TORRALIX.Common
{
    /// <summary>
    /// An object that holds the subscriptions it disposes together with itself.
    /// </summary>
    public interface ICompositDisposable : IDisposable
    {
        CompositeDisposable Disposables { get; }
    }
}
