/*
 * Process-wide wrapper around a single, lazily built Unity container. Current creates the one
 * Container on first read, and uc creates the Unity container on first use, so configuration,
 * registration and resolution all share one registry. The parameterless-lifetime RegisterType
 * overloads default to ContainerControlledLifetimeManager, which hands out one instance per
 * registration for the container's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Unity;
using Unity.Configuration;
using Unity.Lifetime;

namespace Talnelio.Common.IoC
{
    public class Container
    {
        private static Container container;
        private IUnityContainer _uc;

        private Container()
        {

        }

        public static Container Current
        {
            get
            {
                if (container == null)
                {
                    container = new Container();
                }
                return container;
            }
        }

        private IUnityContainer uc
        {
            get
            {
                if (_uc == null)
                {
                    _uc = new UnityContainer();
                }
                return _uc;
            }
        }

        /// <summary>
        /// Only a Unity configuration section is applied, through its default container element;
        /// any other section, or null, is ignored without error.
        /// </summary>
        public void Configure(ConfigurationSection section)
        {
            if (section is UnityConfigurationSection)
            {
                (section as UnityConfigurationSection).Containers.Default.Configure(uc);
            }
        }

        public TInterface Resolve<TInterface>()
        {
            return uc.Resolve<TInterface>();
        }

        public TInterface Resolve<TInterface>(string name)
        {
            return uc.Resolve<TInterface>(name);
        }

        public object Resolve(Type type)
        {
            return uc.Resolve(type);
        }

        public object Resolve(Type type, string name)
        {
            return uc.Resolve(type, name);
        }

        public IEnumerable<TInterface> ResolveAll<TInterface>()
        {
            return uc.ResolveAll<TInterface>();
        }

        public IEnumerable<object> ResolveAll(Type type)
        {
            return uc.ResolveAll(type);
        }

        public Container RegisterInstance<TInterface>(TInterface instance)
        {
            uc.RegisterInstance(instance);
            // Returning this lets registrations chain, as in
            // Current.RegisterInstance(a).RegisterType<IX, X>().
            return this;
        }

        public Container RegisterInstance<TInterface>(string name, TInterface instance)
        {
            uc.RegisterInstance(name, instance);
            return this;
        }

        public Container RegisterType<TFrom, TTo>() where TTo : TFrom
        {
            // The unnamed overload defaults to one shared instance for the container's lifetime,
            // the same rule the named overload below uses.
            return RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());
        }

        public Container RegisterType<TFrom, TTo>(string name) where TTo : TFrom
        {
            return RegisterType<TFrom, TTo>(name, new ContainerControlledLifetimeManager());
        }

        public Container RegisterType<TFrom, TTo>(LifetimeManager lifetimeManager) where TTo : TFrom
        {
            // Because of the cast, a LifetimeManager that does not implement ITypeLifetimeManager
            // throws InvalidCastException here.
            uc.RegisterType<TFrom, TTo>((ITypeLifetimeManager)lifetimeManager);
            return this;
        }

        public Container RegisterType<TFrom, TTo>(string name, LifetimeManager lifetimeManager) where TTo : TFrom
        {
            uc.RegisterType<TFrom, TTo>(name, (ITypeLifetimeManager)lifetimeManager);
            return this;
        }
    }
}
