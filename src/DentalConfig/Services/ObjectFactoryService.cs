/*
 * Wraps a keyed service provider so callers can resolve objects by type, with or without a key,
 * and test whether something is registered. Each generic overload forwards to its Type-based
 * overload.
 */
using DentalConfig.TypeExtensions;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DentalConfig.Services
{
	public class ObjectFactoryService : IObjectFactoryService
	{
		internal IKeyedServiceProvider ServiceProvider { get; }

		public ObjectFactoryService(IKeyedServiceProvider serviceProvider) => 
			ServiceProvider = serviceProvider;

		/// <summary>
		/// The factory registered in the host's service provider; null before the host has set
		/// the provider.
		/// </summary>
		public static IObjectFactoryService DefaultInstance =>
			DentalConfig.Ioc.DependencyFactoryContainer.ServiceProvider?.GetService<IObjectFactoryService>();

		public TObject Create<TObject>(object key) where TObject : class => 
			Create(typeof(TObject), key).As<TObject>();

		/// <summary>
		/// GetKeyedService returns null rather than throwing when nothing is registered for the
		/// type and key.
		/// </summary>
		public object Create(Type type, object key) => 
			ServiceProvider.GetKeyedService(type, key);

		/// <summary>
		/// The check works by resolving the service, so an instance may be created and its
		/// constructor runs.
		/// </summary>
		public bool ContainsKey(Type type, object key) => 
			Create(type, key) != null;

		public TObject Create<TObject>() where TObject : class => 
			Create(typeof(TObject)).As<TObject>();

		public object Create(Type type) =>
			ServiceProvider.GetService(type);

		public bool ContainsKey(Type type) =>
			Create(type) != null;

	}
}
