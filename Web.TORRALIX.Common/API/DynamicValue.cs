/*
 * Turns one named property of an INotifyPropertyChanged object into an observable stream. The
 * constructor finds the property by reflection and keeps only the PropertyChanged events for that
 * name. Each matching event is then mapped to a fresh read of the value.
 */
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reflection;

namespace Web.TORRALIX.Common.API;

/// <summary>Watches one property of a subject that raises <see cref="INotifyPropertyChanged.PropertyChanged"/> and pushes each change.</summary>
public sealed class DynamicValue : IObservable<object?>
{
	private readonly object m_subject;
	private readonly PropertyInfo m_property;
	private readonly IObservable<object?> m_changes;

	public DynamicValue(INotifyPropertyChanged subject, string propertyName)
	{
		m_subject = subject;
		m_property = subject.GetType().GetProperty(propertyName) ?? throw new ArgumentException($"'{propertyName}' is not a property of {subject.GetType().Name}.", nameof(propertyName));
		// FromEventPattern attaches the handler for each subscription and detaches it when that
		// subscription is disposed, so no handler stays while nobody subscribes.
		m_changes = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(x => subject.PropertyChanged += x, x => subject.PropertyChanged -= x)
			.Where(x => x.EventArgs.PropertyName == propertyName)
			.Select(_ => GetCurrentValue());
	}

	public object? GetCurrentValue()
	{
		return m_property.GetValue(m_subject);
	}

	public IDisposable Subscribe(IObserver<object?> observer)
	{
		return m_changes.Subscribe(observer);
	}
}
