/*
 * Process-wide registry of IStartable services, keyed by type full name and instance name, that
 * counts the users of each entry. The first user of an entry builds the service through its
 * parameterless constructor and starts it. The last release stops it, disposes it and removes the
 * entry. Callers reach the single manager through System. LocateService and ReleaseService both
 * lock it.
 */
using System;
using System.Collections;
using System.Threading;

namespace GalroRo.Interior.ThreadingOld
{
	public class ManagerInternal
	{
		private Hashtable htServices;
		private static ManagerInternal manSystem;

		private class _ServiceEntry
		{
			private Type typService = null;
			private IStartable isService = null;
			private int nInstCount = 0;

			public _ServiceEntry(Type typService)
			{
				this.typService = typService;
			}

			public IStartable Service
			{
				get { return isService; }
			}

			public int IncUsage()
			{
				// The first user constructs and starts the service; one that fails to start is
				// disposed again.
				if(nInstCount == 0)
				{
					Construct();
					try { isService.Start(); } catch { Destruct(); throw; }
				}

				nInstCount++;
				return nInstCount;
			}

			/// <summary>
			/// The count never drops below zero, so extra releases do nothing.
			/// </summary>
			public int DecUsage()
			{
				if(nInstCount > 0)
				{
					nInstCount--;
					if(nInstCount == 0)
					{
						isService.Stop();
						Destruct();
					}
				}

				return nInstCount;
			}

			private void Construct()
			{
				isService = (IStartable)typService.GetConstructor(Type.EmptyTypes).Invoke(null);
			}

			private void Destruct()
			{
				isService.Dispose();
				isService = null;
			}
		}

		private ManagerInternal()
		{
			htServices = new Hashtable();
		}

		public IStartable LocateService(Type typService, string strInstName, bool bCreate)
		{
			lock(this)
			{
				CheckType(typService);

				// For example, type "A.B" with instance name "x" gives the key "A.B:x". A null
				// name gives "A.B:".
				string strServiceKey = typService.FullName + ":" + strInstName;

				_ServiceEntry seGetService = (_ServiceEntry)htServices[strServiceKey];

				// With bCreate false, an unknown key returns null and nothing is created.
				if(bCreate && seGetService == null)
				{
					seGetService = new _ServiceEntry(typService);
					// The entry is added before IncUsage. If the start fails, the entry stays with
					// a count of zero, and the next call builds the service again.
					htServices.Add(strServiceKey, seGetService);
				}

				if(seGetService != null)
				{
					// Every non-null result counts as one use, and a matching ReleaseService is
					// needed before the service is stopped.
					seGetService.IncUsage();
					return seGetService.Service;
				}

				return null;
			}
		}

		public void ReleaseService(IStartable srClose)
		{
			lock(this)
			{
				// Entries are matched by reference to the service. A service not found here is
				// ignored.
				foreach(DictionaryEntry deCheck in htServices)
				{
					var seCheck = (_ServiceEntry)deCheck.Value;

					if(seCheck.Service == srClose)
					{
						seCheck.DecUsage();

						if(seCheck.Service == null)
						{
							// Removing from the Hashtable during foreach is allowed here only
							// because the loop breaks straight after.
							htServices.Remove(deCheck.Key);
						}

						break;
					}
				}
			}
		}

		private void CheckType(Type typService)
		{
			// The interface is looked up by its simple name, not by its full type.
			if (typService.GetInterface(typeof(IStartable).Name) == null)
			{
				throw new InvalidCastException("Service object must implement IStartable.");
			}

			if (typService.GetConstructor(Type.EmptyTypes) == null)
			{
				throw new ArgumentException("Unable to find constructor with no arguments.");
			}
		}

		public static ManagerInternal System
		{
			get
			{
				// Lazy creation without a lock; when two threads race, only the first manager
				// stored is kept.
				if(manSystem == null)
				{
					Interlocked.CompareExchange(ref manSystem, new ManagerInternal(), null);
				}
				
				return manSystem;
			}
		}
	}
}
