/*
 * Extension helpers for suffix trimming, registering disposables, enum attribute lookup, and
 * copying or binding values between objects by reflection. The copy and bind methods all follow
 * one pattern: they collect readable properties on the source and writable ones on the target,
 * keep the pairs that share a name and type, and move values with reflection. ReactiveCopy and
 * CopyTo copy once. The two bind methods subscribe to change notifications and return one
 * CompositeDisposable holding every subscription, so disposing it ends the binding.
 * AddToDisposables returns its argument, so a subscription can be created and registered in one
 * expression.
 */
using DynamicData.Binding;
using ReactiveUI;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reflection;

namespace Application.TORRALIX.Common
{
    public static class Extensions
    {
        /// <summary>
        /// Removes the suffix once, and only when the input ends with it under the given
        /// comparison. A null or empty suffix returns the input unchanged. For example, "a.log.log"
        /// with ".log" gives "a.log".
        /// </summary>
        public static string TrimEnd(this string input, string suffix, StringComparison comparisonType = StringComparison.CurrentCulture)
        {
            if (string.IsNullOrEmpty(suffix) || !input.EndsWith(suffix, comparisonType))
            {
                return input;
            }

            return input[..^suffix.Length];
        }

        /// <summary>
        /// Adds the disposable to the holder's collection and returns the same instance, so the
        /// call can end a subscription expression.
        /// </summary>
        public static IDisposable AddToDisposables(this IDisposable disposable, ICompositDisposable compositDisposable)
        {
            compositDisposable.Disposables.Add(disposable);

            return disposable;
        }

        public static IDisposable AddToDisposables(this IDisposable disposable, CompositeDisposable compositDisposable)
        {
            compositDisposable.Add(disposable);

            return disposable;
        }

        /// <summary>
        /// Finds the enum member by its name and returns the first attribute of type T declared
        /// directly on it, or null if it has none.
        /// </summary>
        public static T? GetAttribute<T>(this Enum value)
            where T : Attribute
        {
            var type = value.GetType();
            // A value that is not a single named member, such as an undefined number or a
            // combination of flags, finds no member here, and memInfo[0] then throws.
            var memInfo = type.GetMember(value.ToString());
            var attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
            return attributes.Length > 0
              ? (T)attributes[0]
              : null;
        }

        /// <summary>
        /// Copies values once between two reactive objects, using only properties marked
        /// [Reactive]. A source property is copied only when the target has a [Reactive] property
        /// with the same name and type and both accessors. Properties without a partner stay
        /// untouched on both sides.
        /// </summary>
        public static void ReactiveCopy<T, Q>(this T from, Q to)
            where T : ReactiveObjectBase
            where Q : ReactiveObjectBase
        {
            var fromProperties = from.GetType().GetProperties().Where(x => x.GetCustomAttributes<ReactiveUI.Fody.Helpers.ReactiveAttribute>().Any() && x.GetGetMethod() != null);
            var qProperties = to.GetType().GetProperties().Where(x => x.GetCustomAttributes<ReactiveUI.Fody.Helpers.ReactiveAttribute>().Any() && x.GetSetMethod() != null && x.GetGetMethod() != null);
            var matchingProperties = fromProperties.Where(x => qProperties.Any(y => y.Name == x.Name && y.PropertyType == x.PropertyType));

            foreach (var tProperty in matchingProperties)
            {
                var qProperty = qProperties.Single(x => x.Name == tProperty.Name);
                var value = tProperty.GetValue(from);

                // Change events are raised explicitly around the reflective set, so observers of
                // the target hear about each copied property.
                to.RaisePropertyChanging(qProperty.Name);
                qProperty.SetValue(to, value);
                to.RaisePropertyChanged(qProperty.Name);
            }
        }

        /// <summary>
        /// Copies the properties declared by data definition interfaces that both objects
        /// implement. The runtime types are inspected rather than T and Q, so an interface that
        /// only the concrete classes share is still found.
        /// </summary>
        public static void CopyTo<T, Q>(this T from, Q to)
            where T : IDataDefinition
            where Q : IDataDefinition
        {
            var toType = to.GetType();
            var fromType = from.GetType();
            // Keeps IDataDefinition itself plus each interface inheriting it directly or
            // indirectly, because GetInterfaces on an interface lists all its ancestors.
            var toDataDefinitions = toType.GetInterfaces().Where(x => x == typeof(IDataDefinition) || x.GetInterfaces().Contains(typeof(IDataDefinition)));
            var fromDataDefinitions = fromType.GetInterfaces().Where(x => x == typeof(IDataDefinition) || x.GetInterfaces().Contains(typeof(IDataDefinition)));

            // At least one shared interface other than the base is required, so a pair that
            // implements only IDataDefinition throws below.
            var validDataDefinition = toDataDefinitions.Any(x => x != typeof(IDataDefinition) && fromDataDefinitions.Contains(x));

            if (!validDataDefinition)
            {
                throw new Exception($"{toType} does not define a matching IDataDefinition from {fromType}");
            }

            var validDataDefinitions = toDataDefinitions.Where(x => fromDataDefinitions.Contains(x));
            // Only properties with both accessors on a shared interface are candidates; properties
            // found only on the concrete classes are never copied.
            var sharedProperties = validDataDefinitions.SelectMany(x => x.GetProperties().Where(y => y.GetGetMethod() != null && y.GetSetMethod() != null)).Distinct();

            var fromProperties = fromType.GetProperties().Where(x => sharedProperties.Any(y => y.Name == x.Name)).Where(x => x.GetGetMethod() != null);
            var qProperties = toType.GetProperties().Where(x => sharedProperties.Any(y => y.Name == x.Name)).Where(x => x.GetSetMethod() != null);
            var matchingProperties = fromProperties.Where(x => qProperties.Any(y => y.Name == x.Name && y.PropertyType == x.PropertyType));

            foreach (var tProperty in matchingProperties)
            {
                var qProperty = qProperties.Single(x => x.Name == tProperty.Name);
                // Notifications around the assignment are raised only if the target implements
                // IReactiveObject; other targets are assigned without them.
                var value = tProperty.GetValue(from);

                (to as IReactiveObject)?.RaisePropertyChanging(qProperty.Name);
                qProperty.SetValue(to, value);
                (to as IReactiveObject)?.RaisePropertyChanged(qProperty.Name);
            }
        }

        /// <summary>
        /// Forwards changes of the source's [Reactive] properties to the target's [Reactive]
        /// properties with the same name and type, until the returned disposable is disposed. When
        /// populateOnBinding is true, the current values are copied first.
        /// </summary>
        public static IDisposable ReactiveBindOneWay<T, Q>(this T from, Q to, bool populateOnBinding = true)
            where T : ReactiveObjectBase
            where Q : ReactiveObjectBase
        {
            var compositeDisposable = new CompositeDisposable();
            var fromProperties = from.GetType().GetProperties().Where(x => x.GetCustomAttributes<ReactiveUI.Fody.Helpers.ReactiveAttribute>().Any() && x.GetGetMethod() != null);
            // A null target is tolerated: qProperties stays null, every source property counts as
            // matching, and each write below is skipped, so the subscriptions exist but change
            // nothing.
            var qProperties = to?.GetType().GetProperties().Where(x => x.GetCustomAttributes<ReactiveUI.Fody.Helpers.ReactiveAttribute>().Any() && x.GetSetMethod() != null && x.GetGetMethod() != null);
            var matchingProperties = fromProperties.Where(x => qProperties?.Any(y => y.Name == x.Name && y.PropertyType == x.PropertyType) ?? true);

            foreach (var tProperty in matchingProperties)
            {
                var qProperty = qProperties?.Single(x => x.Name == tProperty.Name) ?? null;

                if (populateOnBinding)
                {
                    var value = tProperty.GetValue(from);

                    qProperty?.SetValue(to, value);
                }

                // The handler reads from the emitted object, which is the source, and writes to
                // the captured target; the closure keeps both objects reachable until disposal.
                from.WhenAnyPropertyChanged(tProperty.Name).Subscribe(x =>
                {
                    var value = tProperty.GetValue(x);

                    qProperty?.SetValue(to, value);
                }).AddToDisposables(compositeDisposable);
            }

            return compositeDisposable;
        }

        /// <summary>
        /// Links matching [Reactive] properties in both directions, so here the source properties
        /// also need setters. Nothing is copied at bind time, so the two sides stay different until
        /// one of them changes.
        /// </summary>
        public static IDisposable ReactiveBindTwoWay<T, Q>(this T from, Q to)
            where T : ReactiveObjectBase
            where Q : ReactiveObjectBase
        {
            var compositeDisposable = new CompositeDisposable();
            var fromProperties = from.GetType().GetProperties().Where(x => x.GetCustomAttributes<ReactiveUI.Fody.Helpers.ReactiveAttribute>().Any() && x.GetSetMethod() != null && x.GetGetMethod() != null);
            var qProperties = to.GetType().GetProperties().Where(x => x.GetCustomAttributes<ReactiveUI.Fody.Helpers.ReactiveAttribute>().Any() && x.GetSetMethod() != null && x.GetGetMethod() != null);
            var matchingProperties = fromProperties.Where(x => qProperties.Any(y => y.Name == x.Name && y.PropertyType == x.PropertyType));

            foreach (var tProperty in matchingProperties)
            {
                var qProperty = qProperties.Single(x => x.Name == tProperty.Name);

                from.WhenAnyPropertyChanged(tProperty.Name).Subscribe(x =>
                {
                    var value = tProperty.GetValue(x);

                    qProperty.SetValue(to, value);
                }).AddToDisposables(compositeDisposable);

                // The reverse subscription watches the target property with the same name and
                // writes its value back into the source.
                to.WhenAnyPropertyChanged(tProperty.Name).Subscribe(x =>
                {
                    var value = qProperty.GetValue(x);

                    tProperty.SetValue(from, value);
                }).AddToDisposables(compositeDisposable);
            }

            return compositeDisposable;
        }
    }
}
