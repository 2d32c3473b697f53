/*
 * Registers a delegate type as a transient service so that calling the resolved delegate builds
 * its return type with ActivatorUtilities. The delegate's arguments become explicit constructor
 * arguments, and any other constructor parameters come from the container. An expression tree
 * wraps the ObjectFactory in a lambda of the delegate's own signature.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Obbezo.WM.Classses
{
    public static class ServiceExtensionMethods
    {
        public static IServiceCollection AddFactoryDelegate<TDelegate>(this IServiceCollection serviceCollecton) where TDelegate : Delegate
        {
            var delegateInfo = typeof(TDelegate).GetMethod("Invoke");

            // A void delegate has no type for the factory to construct, so it is rejected.
            if (delegateInfo.ReturnType == typeof(void))
            {
                throw new ArgumentException("The delegate must have a return type.", nameof(TDelegate));
            }

            // The parameter types tell CreateFactory which constructor arguments the caller
            // supplies. For Func<string, Foo>, the string is passed in directly and Foo's other
            // dependencies are resolved.
            var serviceType =
                Expression.Constant(
                    ActivatorUtilities.CreateFactory(delegateInfo.ReturnType,
                    (from T in delegateInfo.GetParameters() select T.ParameterType).ToArray()
                        ));

            var objectFactoryInfo = typeof(ObjectFactory).GetMethod("Invoke");

            var parameters = (
                from T in delegateInfo.GetParameters() select Expression.Parameter(T.ParameterType)
                ).ToArray();
            // Boxes each argument into object[] in declaration order, matching the argument types
            // given to CreateFactory.
            var arrayInit = Expression.NewArrayInit(typeof(object), from T in parameters select Expression.TypeAs(T, typeof(object)));

            var serviceProvider = Expression.Parameter(typeof(IServiceProvider));

            // The outer lambda captures the resolving provider, and the inner TDelegate lambda
            // casts the factory's object result to the return type.
            var assemblyFactory =
                Expression.Lambda<Func<IServiceProvider, object>>(
                    Expression.Lambda<TDelegate>(
                        Expression.Convert(
                            Expression.Call(serviceType, objectFactoryInfo, serviceProvider, arrayInit),
                            delegateInfo.ReturnType),
                        parameters),
                    serviceProvider);

            serviceCollecton.Add(new ServiceDescriptor(typeof(TDelegate), assemblyFactory.Compile(), ServiceLifetime.Transient));

            return serviceCollecton;
        }
    }
}
