/*
 * Static access point to a dependency resolver stored by Initialize. Each Resolve call first
 * checks that a resolver exists and then delegates to it.
 */
using System;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types {
    public static class IoC {
        private static IDependencyResolver resolver;

        public static IDependencyResolver Resolver {
            get { return resolver; }
        }

        public static IDependencyContainer Container {
            // A cast, so it throws InvalidCastException when the resolver does not also implement
            // IDependencyContainer, and returns null before Initialize.
            get { return (IDependencyContainer)resolver; }
        }


        /// <summary>
        /// Can be called again to replace the resolver; passing null makes later Resolve calls
        /// throw.
        /// </summary>
        public static void Initialize(IDependencyResolver depedencyResolver) {
            resolver = depedencyResolver;
        }

        public static T Resolve<T>() {
            CheckInitialized();
            return resolver.Resolve<T>();
        }

        public static object Resolve(Type type) {
            CheckInitialized();
            return resolver.Resolve(type);
        }

        public static T Resolve<T>(string name) {
            CheckInitialized();
            return resolver.Resolve<T>(name);
        }

        public static T[] ResolveAll<T>() {
            CheckInitialized();
            return resolver.ResolveAll<T>();
        }

        private static void CheckInitialized() {
            if (resolver == null)
                throw new Exception("Clase IoC no inicializada");
        }
    }
}
