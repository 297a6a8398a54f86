namespace NorsaVex.CVM.Common.Core
{
	using System;
	using System.Collections.Generic;

	using CommonServiceLocator;
	using Unity;

	/// <summary>
	/// Implement the <see cref="IServiceLocator"/> for unity.
	/// </summary>
	public class UnityServiceLocator : IServiceLocator
	{
		#region Fields

		/// <summary>
		/// The Unity container.
		/// </summary>
		private readonly IUnityContainer container;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		///  Constructor
		/// </summary>
		/// <param name="container">
		/// The container.
		/// </param>
		public UnityServiceLocator(IUnityContainer container)
		{
			this.container = container;
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Resolves the requested service from the Unity container.
		/// </summary>
		/// <param name="serviceType">
		/// The service Type.
		/// </param>
		/// <returns>
		/// The requested object.
		/// </returns>
		public object GetService(Type serviceType)
		{
			// Resolve failures surface as Unity exceptions; no null is returned for unregistered
			// types.
			return this.container.Resolve(serviceType);
		}

		#endregion

		public object GetInstance(Type serviceType)
		{
			return this.container.Resolve(serviceType);
		}

		public object GetInstance(Type serviceType, string key)
		{
			// A null key resolves the default, unnamed registration.
			return this.container.Resolve(serviceType, key);
		}

		public IEnumerable<object> GetAllInstances(Type serviceType)
		{
			// Unity's ResolveAll returns only named registrations, so the default unnamed one is
			// not included.
			return this.container.ResolveAll(serviceType);
		}

		public TService GetInstance<TService>()
		{
			return this.container.Resolve<TService>();
		}

		public TService GetInstance<TService>(string key)
		{
			return this.container.Resolve<TService>(key);
		}

		public IEnumerable<TService> GetAllInstances<TService>()
		{
			return this.container.ResolveAll<TService>();
		}
	}
}
