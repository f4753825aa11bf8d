/*
 * Registers a decorator chain with Autofac: the base type and each inner decorator are registered
 * under names built from a key and a position, and each decorator gets the previous link through
 * its constructor parameter of the interface type. Only the outermost decorator is registered as
 * the interface itself.
 */
using Autofac;
using System;
using System.Linq;

namespace Daltatra.CaravanCore.Extensions
{
    public static class ContainerBuilderExtensions
    {
        public static void RegisterDecorated<TBase, TInterface>(this ContainerBuilder builder, params Type[] decorators)
            where TBase : TInterface
        {
            RegisterDecorated<TBase, TInterface>(builder, typeof(TInterface).Name, decorators);
        }

        public static void RegisterDecorated<TBase, TInterface>(this ContainerBuilder builder, string keyBase, params Type[] decorators)
            where TBase : TInterface
        {
            var numOfDecorators = decorators.Length;
            builder.RegisterType<TBase>().Named<TInterface>($"{keyBase}-0");

            // Decorator x-1 is named keyBase-x and wraps keyBase-(x-1); with decorators [A, B],
            // the base is key-0 and A is key-1, wrapping key-0.
            for (int x = 1; x < numOfDecorators; x++)
            {
                var decoratorType = decorators[x - 1];
                var keyCurrent = $"{keyBase}-{x}";
                var previousKey = $"{keyBase}-{x - 1}";

                builder.RegisterType(decoratorType).WithParameter((parameterInfo, context) =>
                {
                    return parameterInfo.ParameterType == typeof(TInterface);
                },
                    (parameterInfo, context) =>
                    {
                        return context.ResolveNamed<TInterface>(previousKey);
                    }).Named<TInterface>(keyCurrent).InstancePerLifetimeScope();
            }

            // The last decorator wraps the highest named link; an empty decorators array makes
            // Last() throw.
            builder.RegisterType(decorators.Last()).WithParameter((parameterInfo, context) =>
            {
                return parameterInfo.ParameterType == typeof(TInterface);
            },
                (parameterInfo, context) =>
                {
                    return context.ResolveNamed<TInterface>($"{keyBase}-{numOfDecorators - 1}");
                }).As<TInterface>().InstancePerLifetimeScope();
        }
    }
}
