using Application.TORRALIX.Common.Attributes;

using ReactiveUI;

using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Application.TORRALIX.Common
{
    /// <summary>
    /// Use for Blazor components that need to use ReactiveUI.
    /// </summary>
    public abstract class ReactiveObjectBase : ReactiveObject, ICompositDisposable
    {
        private CompositeDisposable m_disposables = new CompositeDisposable();

        [JsonIgnore]
        public CompositeDisposable Disposables
        {
            get
            {
                if (m_disposables is not null && !m_disposables.IsDisposed)
                {
                    return m_disposables;
                }

                m_disposables = new CompositeDisposable();
                return m_disposables;
            }
        }

        private static readonly Action _voidAction = () =>
        {
        };

        public ReactiveObjectBase()
        {
            BindCommands();
        }

        private void BindCommands()
        {
            var propInfos = GetType().GetProperties().Where(x => typeof(IReactiveCommand).IsAssignableFrom(x.PropertyType) && x.CanWrite && x.GetCustomAttribute<DoNotBindAttribute>() is null);
            foreach (var pi in propInfos)
            {
                var takesNoParams = pi.PropertyType.GetGenericArguments().All(x => x == typeof(Unit));
                var handlerName = pi.GetCustomAttributes<HandlerAttribute>().SingleOrDefault()?.MethodName;

                if (string.IsNullOrEmpty(handlerName) && takesNoParams)
                {
                    var voidCommand = ReactiveCommand.Create(_voidAction);
                    Disposables.Add(voidCommand);
                    pi.SetValue(this, voidCommand);
                    continue;
                }

                if (string.IsNullOrEmpty(handlerName))
                {
                    continue;
                }

                // Build the methods and exceptable args to fill in the command generics based on the property info generics
                var maybeMethods = GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy).Where(x => x.Name.Equals(handlerName));
                var (paramType, returnType) = (pi.PropertyType.GetGenericArguments()[0], pi.PropertyType.GetGenericArguments()[1]);

                // Ensure method returns correct returnType
                var maybeMethodsFiltered = maybeMethods.Where(x =>
                {
                    if (x.ReturnType == returnType)
                    {
                        return true;
                    }

                    if (x.ReturnType == typeof(void) && returnType == typeof(Unit))
                    {
                        return true;
                    }

                    if (x.ReturnType == typeof(Task<Unit>) && returnType == typeof(Unit))
                    {
                        return true;
                    }

                    if (x.ReturnType.IsGenericType && x.ReturnType.GetGenericTypeDefinition() == typeof(Task<>) && x.ReturnType.GetGenericArguments().FirstOrDefault() == returnType)
                    {
                        return true;
                    }

                    return false;
                });

                // Ensure that method takes a single param of type paramType or nothing in the case that paramType is Unit
                var maybeMethodsValidated = maybeMethodsFiltered.Where(x =>
                {
                    if (paramType == typeof(Unit) && x.GetParameters().Length == 0)
                    {
                        return true;
                    }

                    if (paramType != typeof(Unit) && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == paramType)
                    {
                        return true;
                    }

                    return false;
                });

                // Throw if there are no matching methods
                var propMethod = maybeMethodsValidated.SingleOrDefault();
                if (propMethod is null)
                {
                    throw new ArgumentOutOfRangeException("method");
                }

                // Determine if the method returns a task
                var isAsync = propMethod.ReturnType.IsGenericType && propMethod.ReturnType.GetGenericTypeDefinition() == typeof(Task<>);

                // Determine the type that the method accepts
                var methodParam = propMethod.GetParameters().FirstOrDefault()?.ParameterType;

                Type funcType;
                // Build the correct func for the method;
                if (!isAsync && returnType == typeof(Unit) && methodParam is null)
                {
                    // void method
                    funcType = typeof(Action);
                }
                else if (!isAsync && returnType == typeof(Unit) && methodParam is not null)
                {
                    // void method expecting params
                    funcType = typeof(Action<>).MakeGenericType(methodParam);
                }
                else if (!isAsync && returnType == typeof(Unit))
                {
                    // void method which does not expect params but which received a Unit param type in the T<Request, Response> generic
                    funcType = typeof(Action<>).MakeGenericType(Type.EmptyTypes);
                }
                else if (methodParam is null)
                {
                    funcType = typeof(Func<>).MakeGenericType(propMethod.ReturnType);
                }
                else
                {
                    funcType = typeof(Func<,>).MakeGenericType(methodParam, propMethod.ReturnType);
                }

                dynamic createdMethod = propMethod.CreateDelegate(funcType, this);

                // If we're dealing with an Action or Func do not create a task since that is handled unqituelly
                dynamic rxCommand;
                if (isAsync is false)
                {
                    rxCommand = ReactiveCommand.Create(createdMethod);
                }
                else
                {
                    rxCommand = ReactiveCommand.CreateFromTask(createdMethod);
                }

                Disposables.Add(rxCommand);
                pi.SetValue(this, rxCommand);
            }
        }

        public virtual void Dispose()
        {
            m_disposables?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
